/*
 * Hosts a web browser for sign-in and watches its navigations for the callback address from the
 * shared authentication view model. A navigation to that address is cancelled and handed to
 * AuthenticationCompleted listeners, who can read the redirect URI from the event arguments. The
 * first completed page, or any failed navigation, plays a popup-out transition, then swaps the
 * loading panel for the browser and plays a popup-in transition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Obvovia.Phone.Views
{
    public partial class Authentication : UserControl
    {
        /// <summary>
        /// Set only after the first successful navigation, so later pages skip the animation;
        /// failures do not set it.
        /// </summary>
        bool _isLoaded;

        public Authentication()
        {
            InitializeComponent();
            _isLoaded = false;
            DataContext = AuthenticationViewModel.Instance;
        }

        public event EventHandler<NavigatingEventArgs> AuthenticationCompleted;

        private void WebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // A prefix match on absolute URIs, so a callback carrying a query string or fragment
            // still matches.
            if (e.Uri.AbsoluteUri.StartsWith(AuthenticationViewModel.Instance.CallbackUrl.AbsoluteUri))
            {
                // Cancelling keeps the browser from loading the callback address itself.
                e.Cancel = true;
                if (AuthenticationCompleted != null)
                    AuthenticationCompleted(this, e);
            }
        }

        void WebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (!_isLoaded)
            {
                BeginOpenAnimation();
                _isLoaded = true;
            }
        }

        void WebBrowser_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            BeginOpenAnimation();
        }

        void BeginOpenAnimation()
        {
            PopupOutTransition popupOutTransition = TransitionService.GetPopupOutTransition(this);
            ITransition popupOutElementTransition = popupOutTransition.Open.GetTransition(this);
            // Popup-in is chained on Completed, so the opacity swap and the second transition
            // happen only after popup-out finishes.
            popupOutElementTransition.Completed += (s2, e2) =>
                {
                    PopupInTransition popupInTransition = TransitionService.GetPopupInTransition(this);
                    ITransition popupInElementTransition = popupInTransition.Open.GetTransition(this);
                    this.LoadingPanel.Opacity = 0;
                    this.WebBrowser.Opacity = 1;
                    popupInElementTransition.Begin();
                };
            popupOutElementTransition.Begin();
        }
    }
}
