// The toolkit's frame (Microsoft.Phone.Controls.TransitionFrame) with the app's own popup: one
// element shown over the page (sign-in, forms) until it is closed. Its template (themes/generic.xaml)
// holds the page's presenter and the popup's PopupFrame.
using System;
using System.ComponentModel;
using System.Windows;
using Obvovia.Phone;

namespace Microsoft.Phone.Controls
{
    [TemplatePart(Name = PopupPresenterName, Type = typeof(PopupFrame))]
    public class TransitionFrame : PhoneApplicationFrame
    {
        private const string PopupPresenterName = "PopupPresenter";

        private PopupFrame _popupPresenter;
        private double _popupWidth;
        private double _popupHeight;
        private Action _popupClosed;

        public TransitionFrame()
        {
            DefaultStyleKey = typeof(TransitionFrame);
            BackKeyPress += OnBackKeyPress;
        }

        /// <summary>
        /// The element shown over the page, or null when no popup is open.
        /// </summary>
        public UIElement PopupContent { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _popupPresenter = GetTemplateChild(PopupPresenterName) as PopupFrame;
            UpdatePopupPresenter();
        }

        /// <summary>
        /// Shows the element over the page at that size and plays its popup-in Open transition;
        /// closed runs once the popup is closed. A popup already open is replaced.
        /// </summary>
        public void OpenPopup(UIElement element, double width, double height, Action closed = null)
        {
            PopupContent = element;
            _popupWidth = width;
            _popupHeight = height;
            _popupClosed = closed;
            UpdatePopupPresenter();

            PopupInTransition transition = TransitionService.GetPopupInTransition(element);
            if (transition != null && transition.Open != null)
                transition.Open.GetTransition(element).Begin();
        }

        /// <summary>
        /// Plays the popup's popup-out Close transition, then takes it away and runs its closed
        /// action. Nothing happens when no popup is open.
        /// </summary>
        public void ClosePopup()
        {
            UIElement element = PopupContent;
            if (element == null)
                return;

            PopupOutTransition transition = TransitionService.GetPopupOutTransition(element);
            if (transition != null && transition.Close != null)
            {
                ITransition closeTransition = transition.Close.GetTransition(element);
                closeTransition.Completed += (s, e) => RemovePopup(element);
                closeTransition.Begin();
            }
            else
            {
                RemovePopup(element);
            }
        }

        /// <summary>
        /// While a popup is open, the back key is used up closing it: a form is cancelled as its
        /// cancel button does, any other popup is closed (its closed action runs).
        /// </summary>
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            if (PopupContent == null)
                return;
            e.Cancel = true;
            var element = PopupContent as FrameworkElement;
            if (element != null && element.DataContext is FormViewModel)
                ((FormViewModel)element.DataContext).CancelCommand.Execute(null);
            else
                ClosePopup();
        }

        private void RemovePopup(UIElement element)
        {
            // A popup opened while this one was closing stays.
            if (PopupContent != element)
                return;

            Action closed = _popupClosed;
            PopupContent = null;
            _popupClosed = null;
            UpdatePopupPresenter();

            if (closed != null)
                closed();
        }

        private void UpdatePopupPresenter()
        {
            if (_popupPresenter == null)
                return;

            _popupPresenter.Content = PopupContent;
            _popupPresenter.Width = _popupWidth;
            _popupPresenter.Height = _popupHeight;
            _popupPresenter.Visibility = PopupContent != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
