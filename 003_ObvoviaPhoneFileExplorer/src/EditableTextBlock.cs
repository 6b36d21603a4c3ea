/*
 * Shows a string as a text block that swaps to a text box while IsEditing is true. The template
 * must supply parts named TextBlock and TextBox; OnApplyTemplate binds both to Text and ties their
 * visibility to IsEditing, so IsEditing is the single switch between them. Setting it true focuses
 * the box and selects its text. Enter or losing focus sets it false and raises EditingCompleted;
 * Escape sets it false and raises EditingCanceled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using C1.Phone;

namespace Obvovia.Phone.FileExplorer
{    
    public class EditableTextBlock : Control
    {        
        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate; both stay null until the template
        /// is applied.
        /// </summary>
        TextBlock _textblockElement;
        C1TextBoxBase _textboxElement;

        /// <summary>
        /// Raised after Enter or loss of focus ends editing, once IsEditing is already false.
        /// </summary>
        public event EventHandler EditingCompleted;

        /// <summary>
        /// Raised after Escape ends editing, once IsEditing is already false.
        /// </summary>
        public event EventHandler EditingCanceled;

        public EditableTextBlock()
        {
            // Selects the default style keyed to this type, which supplies the template with the
            // two named parts.
            DefaultStyleKey = typeof(EditableTextBlock);            
        }

        public override void OnApplyTemplate()
        {
            _textblockElement = GetTemplateChild("TextBlock") as TextBlock;
            _textboxElement = GetTemplateChild("TextBox") as C1TextBoxBase;            

            base.OnApplyTemplate();

            // The text block only reads Text; the text box binding is two-way, so what the user
            // types flows back into Text.
            _textblockElement.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this});
            _textboxElement.SetBinding(C1TextBoxBase.C1TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay});
            // The two converters are opposites, so exactly one part shows: IsEditing true
            // collapses the text block and shows the text box.
            _textblockElement.SetBinding(UIElement.VisibilityProperty, new Binding("IsEditing") { Source = this, Converter = C1.Phone.CustomConverter.Create((value,type,param,culture)=> ((bool)value) ? Visibility.Collapsed : Visibility.Visible) });
            _textboxElement.SetBinding(UIElement.VisibilityProperty, new Binding("IsEditing") { Source = this, Converter = C1.Phone.CustomConverter.Create((value, type, param, culture) => ((bool)value) ? Visibility.Visible : Visibility.Collapsed) });

            // Each handler checks IsEditing first, so one edit raises at most one event: after
            // Enter sets IsEditing false, the LostFocus that may follow finds it false and does
            // nothing.
            _textboxElement.LostFocus += (s, e) =>
                {
                    if (IsEditing)
                    {
                        IsEditing = false;
                        if (EditingCompleted != null)
                            EditingCompleted(this, e);
                    }
                };

            _textboxElement.KeyDown += (s, e) =>
                {
                    if (IsEditing)
                    {
                        if (e.Key == Key.Escape)
                        {
                            IsEditing = false;
                            if (EditingCanceled != null)
                                EditingCanceled(this, e);
                        }
                        else if (e.Key == Key.Enter)
                        {
                            IsEditing = false;
                            if (EditingCompleted != null)
                                EditingCompleted(this, e);
                        }
                    }
                };
        }

        #region Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion

        #region IsEditing
        /// <summary>
        /// The callback acts only on a change to true; a change to false just flips the visibility
        /// bindings, and the events come from the handlers that set it.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, (d, a) =>
                {
                    var ctrl = d as EditableTextBlock;
                    if ((bool)a.NewValue)
                        ctrl.BeginEdit();
                }));

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }
        #endregion

        #region TextTrimming
        /// <summary>
        /// TextTrimming, TextWrapping, TextAlignment and MinEditingWidth are not read anywhere in
        /// this class; any effect they have comes through the control template.
        /// </summary>
        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(EditableTextBlock), new PropertyMetadata(TextTrimming.None));

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }
        #endregion

        #region TextWrapping
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(EditableTextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
        #endregion

        #region TextAlignment
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(EditableTextBlock), new PropertyMetadata(TextAlignment.Left));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        #endregion

        #region MinEditingWidth
        public static readonly DependencyProperty MinEditingWidthProperty =
            DependencyProperty.Register("MinEditingWidth", typeof(double), typeof(EditableTextBlock), new PropertyMetadata(.0));

        public double MinEditingWidth
        {
            get { return (double)GetValue(MinEditingWidthProperty); }
            set { SetValue(MinEditingWidthProperty, value); }
        }
        #endregion

        /// <summary>
        /// Does nothing before the template is applied. Focus and selection are queued on the
        /// dispatcher because IsEditing has only just changed, and the text box may still be
        /// collapsed when the callback runs.
        /// </summary>
        void BeginEdit()
        {
            if (_textboxElement != null)
            {
                Dispatcher.BeginInvoke(() =>
                    {
                        _textboxElement.Focus();
                        _textboxElement.SelectAll();
                    });
            }
        }
    }          
}
