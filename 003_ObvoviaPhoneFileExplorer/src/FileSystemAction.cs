using System;
using Obvovia.Phone.Common;
using System.Windows.Media;

namespace Obvovia.Phone.FileExplorer
{
	/// <summary>
	/// Defines an action that comes with its own visual.
	/// </summary>
	public class FileSystemAction
	{
		#region Members

		/// <summary>
		/// Run by ExecuteAction with a callback that reports completion.
		/// </summary>
		private Action<FileSystemAction, FileSystemActionEventArgs, Action<AsyncResponse>> Action;
		/// <summary>
		/// Optional; when set, LoadAction disables the action until it reports back.
		/// </summary>
		private Action<FileSystemAction, Action<AsyncResult>> Load;

		#endregion Members

		#region Constructor

		/// <summary>
		/// New actions start enabled, with an empty-named category (order 3) and requiring network
		/// access.
		/// </summary>
		protected FileSystemAction(string displayName, FileSystemActionContext context)
		{
			IsEnabled = true;
			DisplayName = displayName;
			Context = context;
			Category = new FileSystemActionCategory("");
			NeedsInternetAccess = true;
		}

		public FileSystemAction(string displayName, FileSystemActionContext context, Action<FileSystemAction, FileSystemActionEventArgs, Action<AsyncResponse>> action)
			: this(displayName, context)
		{
			Action += action;
		}

		public FileSystemAction(string displayName, FileSystemActionContext context, Action<FileSystemAction, FileSystemActionEventArgs, Action<AsyncResponse>> action, Action<FileSystemAction, Action<AsyncResult>> load)
			: this(displayName, context)
		{
			Action += action;
			Load += load;
		}

		/// <summary>
		/// Creates a new instance of the FileSystemAction.
		/// </summary>
		/// <param name="displayName">The name of the action.</param>
		/// <param name="icon">The icon of the action.</param>
		/// <param name="action">The method to call when invoked.</param>
		public FileSystemAction(string displayName, ImageSource icon, FileSystemActionContext context, Action<FileSystemAction, FileSystemActionEventArgs, Action<AsyncResponse>> action)
			: this(displayName, context, action)
		{
			Icon = icon;
		}

		#endregion Constructor

		/// <summary>
		/// Gets the display name of the action.
		/// </summary>
		public string DisplayName { get; private set; }

		/// <summary>
		/// Gets the icon of the action.
		/// </summary>
		public ImageSource Icon { get; private set; }

		/// <summary>
		/// Gets whether this action requires an internet connection. Default is true.
		/// </summary>
		public bool NeedsInternetAccess { get; private set; }

		public Uri ApplicationBarIcon { get; set; }

		public FileSystemActionCategory Category { get; set; }

		public bool IsDefault { get; set; }

		public bool IsEnabled { get; set; }

		public FileSystemActionContext Context { get; private set; }

		public object Tag { get; set; }

		/// <summary>
		/// Does nothing, not even calling completed, when no action delegate was given.
		/// </summary>
		public void ExecuteAction(IDispatcher dispatcher, IAppService appService, Action<AsyncResponse> completed)
		{
			if (Action != null)
			{
				if (NeedsInternetAccess)
				{
					// The network check runs first; the action runs only if the check reports a
					// connection.
					appService.IsNetworkAvailableAsync(dispatcher, r =>
					{
						if (r.Result)
						{
							Action.Invoke(this, new FileSystemActionEventArgs(dispatcher, Context), completed);
						}
						else
						{
							// Reports failure before showing the error, so the caller is not kept
							// waiting on the message.
							completed(new AsyncResponse(false));
							appService.ShowErrorAsync(dispatcher, Resources.GlobalResources.NetworkUnavailableMessage);
						}
					});
				}
				else
				{
					Action.Invoke(this, new FileSystemActionEventArgs(dispatcher, Context), completed);
				}
			}
		}

		public void LoadAction(UIDispatcher dispatcher, IAppService appService)
		{
			if (Load != null)
			{
				// Disabled until the loader calls back; any result re-enables it, failed ones
				// included.
				IsEnabled = false;
				Load.Invoke(this, r =>
				{
					IsEnabled = true;
				});
			}
			else
			{
				IsEnabled = true;
			}
		}

		/// <summary>
		/// Actions are equal when display names match, so two actions with the same name count as
		/// duplicates.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is FileSystemAction && this.DisplayName == (obj as FileSystemAction).DisplayName;
		}
	}

	/// <summary>
	/// Groups sub-actions under one name; has no action delegate, so ExecuteAction does nothing for
	/// it.
	/// </summary>
	public class FileSystemActionList : FileSystemAction
	{
		public FileSystemActionList(string displayName)
			: base(displayName, null)
		{
			Actions = new System.Collections.Generic.List<FileSystemAction>();
		}


		public System.Collections.Generic.List<FileSystemAction> Actions { get; set; }
	}
}
