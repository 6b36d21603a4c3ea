/*
 * Page base class that plays a rotation animation whenever the device orientation changes while
 * the page is shown. It remembers the last orientation in a nullable field. OnNavigatedTo seeds
 * that field and OnNavigatedFrom clears it, so animations only run while the page is the current
 * one. The old and new orientations decide the turn: four listed pairs turn 90° counterclockwise,
 * four turn 90° clockwise, and any other pair turns 180° clockwise. The transition targets the
 * frame's current content page rather than this instance.
 */
using System.Windows;
using Microsoft.Phone.Controls;

namespace Obvovia.Phone
{
    public class AutoRotatePage : PhoneApplicationPage
    {
        private PageOrientation? _previousOrientation = null;

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            // With no recorded orientation the page is not current, so no animation runs and the
            // field stays null.
            if (_previousOrientation == null) return;

            var transition = new RotateTransition();
            // For example, LandscapeRight to PortraitUp matches this first group and turns 90°
            // counterclockwise.
            if ((_previousOrientation == PageOrientation.LandscapeRight && e.Orientation == PageOrientation.PortraitUp) ||
                (_previousOrientation == PageOrientation.PortraitUp && e.Orientation == PageOrientation.LandscapeLeft) ||
                (_previousOrientation == PageOrientation.LandscapeLeft && e.Orientation == PageOrientation.PortraitDown) ||
                (_previousOrientation == PageOrientation.PortraitDown && e.Orientation == PageOrientation.LandscapeRight))
            {
                transition.Mode = RotateTransitionMode.In90Counterclockwise;
            }
            else if ((_previousOrientation == PageOrientation.LandscapeLeft && e.Orientation == PageOrientation.PortraitUp) ||
                (_previousOrientation == PageOrientation.PortraitDown && e.Orientation == PageOrientation.LandscapeLeft) ||
                (_previousOrientation == PageOrientation.LandscapeRight && e.Orientation == PageOrientation.PortraitDown) ||
                (_previousOrientation == PageOrientation.PortraitUp && e.Orientation == PageOrientation.LandscapeRight))
            {
                transition.Mode = RotateTransitionMode.In90Clockwise;
            }
            else
            {
                // Reached by opposite pairs such as PortraitUp to PortraitDown and by any pair not
                // listed above.
                transition.Mode = RotateTransitionMode.In180Clockwise;
            }

            // The casts require the RootVisual to be a PhoneApplicationFrame whose Content is a
            // PhoneApplicationPage; anything else throws InvalidCastException.
            var itransition = transition.GetTransition((PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content);
            itransition.Completed += delegate
            {
                itransition.Stop();
            };
            itransition.Begin();
            // Recorded after the animation starts, so the next change is compared against this
            // orientation.
            _previousOrientation = e.Orientation;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            _previousOrientation = null;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Seeding with the current orientation lets the first change after navigation animate.
            _previousOrientation = this.Orientation;
        }
    }
}
