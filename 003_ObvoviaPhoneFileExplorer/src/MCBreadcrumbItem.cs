/*
 * A templated breadcrumb item that re-raises its template button's clicks as its own Click event
 * and keeps a hover flag that drives its visual state. Mouse enter sets IsMouseOver. Mouse leave
 * clears it only while the sub-directory list is hidden. Showing or hiding that list copies its
 * value into IsMouseOver. Each change of IsMouseOver moves the control to the "MouseOver" or
 * "Normal" visual state, so the item stays highlighted while its list is open.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Obvovia.Phone.FileExplorer
{
	/// <summary>
	/// The template is expected to hold a ButtonBase named "Button", whose clicks become this
	/// item's Click event.
	/// </summary>
	[TemplatePart(Name = ButtonElementName, Type = typeof(ButtonBase))]
	public class MCBreadcrumbItem : ContentControl
	{
		#region Members
		/// UI template parts
		protected ButtonBase _buttonElement;

		private const string ButtonElementName = "Button";
		#endregion Members

		public MCBreadcrumbItem()
		{
			// Makes the control look up its default style by this type.
			DefaultStyleKey = typeof(MCBreadcrumbItem);
		}

		public override void OnApplyTemplate()
		{
			// Each time the template is applied, the button part is fetched again and a new click
			// handler is attached to it.
			_buttonElement = GetTemplateChild(ButtonElementName) as ButtonBase;

			base.OnApplyTemplate();

			InitializeButtonElement();
		}

		private void InitializeButtonElement()
		{
			// Re-raises the button's click with this item as sender, passing the button's routed
			// event args unchanged.
			_buttonElement.Click += (s, e) =>
			{
				if (Click != null)
				{
					Click(this, e);
				}
			};
		}

		#region public event EventHandler SubDirectoriesRequested

		public event EventHandler SubDirectoriesRequested;

		#endregion public event EventHandler SubDirectoriesRequested

		#region public FileExplorerBreadcrumbItemState State

		public FileExplorerBreadcrumbItemState State
		{
			get { return (FileExplorerBreadcrumbItemState)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		/// <summary>
		/// Starts as Unloaded, and every change calls UpdateState on the item.
		/// </summary>
		public static readonly DependencyProperty StateProperty =
			DependencyProperty.Register("State", typeof(FileExplorerBreadcrumbItemState), typeof(MCBreadcrumbItem),
			new PropertyMetadata(FileExplorerBreadcrumbItemState.Unloaded, (d, a) =>
			{
				MCBreadcrumbItem breadcrumbItem = d as MCBreadcrumbItem;

				breadcrumbItem.UpdateState();
			}));

		#endregion public FileExplorerBreadcrumbItemState State

		#region public IEnumerable SubDirectories

		public IEnumerable SubDirectories
		{
			get { return (IEnumerable)GetValue(SubDirectoriesProperty); }
			set { SetValue(SubDirectoriesProperty, value); }
		}

		public static readonly DependencyProperty SubDirectoriesProperty =
			DependencyProperty.Register("SubDirectories", typeof(IEnumerable), typeof(MCBreadcrumbItem),
			new PropertyMetadata(null, (d, a) =>
			{
			}));

		#endregion public IEnumerable SubDirectories

		#region public bool IsSubDirectoriesListShown

		public bool IsSubDirectoriesListShown
		{
			get { return (bool)GetValue(IsSubDirectoriesListShownProperty); }
			set { SetValue(IsSubDirectoriesListShownProperty, value); }
		}

		/// <summary>
		/// Showing or hiding the list also sets IsMouseOver to the same value, so an open list
		/// keeps the item highlighted and closing it removes the highlight.
		/// </summary>
		public static readonly DependencyProperty IsSubDirectoriesListShownProperty =
			DependencyProperty.Register("IsSubDirectoriesListShown", typeof(bool), typeof(MCBreadcrumbItem),
			new PropertyMetadata(false, (d, a) =>
			{
				MCBreadcrumbItem breadcrumbItem = d as MCBreadcrumbItem;

				breadcrumbItem.UpdateState();
				breadcrumbItem.UpdateIsMouseOver();
			}));

		#endregion public bool IsSubDirectoriesListShown

		private void UpdateState()
		{
		}

		private void UpdateIsMouseOver()
		{
			IsMouseOver = IsSubDirectoriesListShown;
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			// Setting the flag triggers its change callback, which switches the visual state to
			// "MouseOver".
			IsMouseOver = true;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			// While the sub-directory list is open the highlight stays, so moving the mouse off
			// the item does not clear it.
			if (!IsSubDirectoriesListShown)
			{
				IsMouseOver = false;
			}
		}

		/// <summary>
		/// Chooses between the two common visual states from IsMouseOver alone; the state name
		/// strings must match the names in the control template.
		/// </summary>
		private void UpdateCommonStates(bool useTransitions)
		{
			if (IsMouseOver)
			{
				VisualStateManager.GoToState(this, "MouseOver", useTransitions);
			}
			else
			{
				VisualStateManager.GoToState(this, "Normal", useTransitions);
			}
		}

		#region public bool IsLastItem

		public bool IsLastItem
		{
			get { return (bool)GetValue(IsLastItemProperty); }
			set { SetValue(IsLastItemProperty, value); }
		}

		public static readonly DependencyProperty IsLastItemProperty =
			DependencyProperty.Register("IsLastItem", typeof(bool), typeof(MCBreadcrumbItem),
			new PropertyMetadata(false));

		#endregion public bool IsLastItem

		#region public bool IsFirstItem

		public bool IsFirstItem
		{
			get { return (bool)GetValue(IsFirstItemProperty); }
			set { SetValue(IsFirstItemProperty, value); }
		}

		public static readonly DependencyProperty IsFirstItemProperty =
			DependencyProperty.Register("IsFirstItem", typeof(bool), typeof(MCBreadcrumbItem),
			new PropertyMetadata(false));

		#endregion public bool IsFirstItem

		#region public bool IsMouseOver

		public bool IsMouseOver
		{
			get { return (bool)GetValue(IsMouseOverProperty); }
			set { SetValue(IsMouseOverProperty, value); }
		}

		/// <summary>
		/// Every change of this flag, whether from the mouse handlers or from the list visibility,
		/// switches the visual state at once, since the callback passes false for transitions.
		/// </summary>
		public static readonly DependencyProperty IsMouseOverProperty =
			DependencyProperty.Register("IsMouseOver", typeof(bool), typeof(MCBreadcrumbItem),
			new PropertyMetadata(false, (d, a) =>
			{
				MCBreadcrumbItem breadcrumbItem = d as MCBreadcrumbItem;

				breadcrumbItem.UpdateCommonStates(false);
			}));

		#endregion public bool IsMouseOver

		#region public event RoutedEventHandler Click

		/// <summary>
		/// Raised when the template button is clicked, with this item as sender.
		/// </summary>
		public event RoutedEventHandler Click;

		#endregion public event RoutedEventHandler Click
	}
}
