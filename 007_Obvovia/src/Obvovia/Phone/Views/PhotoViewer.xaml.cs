/*
 * Shows photos as a swipeable carousel: a vertical drag scrolls into a comments panel below the
 * photo, and a pinch or double tap zooms the photo, with like and comment buttons on the
 * application bar. The touch handlers only record state: translations, velocities, the locked drag
 * axis and zoom targets. A per-frame rendering callback then applies inertia, deceleration,
 * snapping and bounce-back, but not while a drag is in progress. Three modes decide which path
 * each frame takes: a single picture, a single picture with comments, and magnified. The
 * size-changed handlers must supply screen and viewport sizes before translations or scroll limits
 * come out right.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Obvovia.Phone;
using Obvovia.Phone.Common;

namespace Obvovia.Phone
{
    public partial class PhotoViewer : AutoRotatePage
    {
        /// <summary>
        /// Overscroll allowance in pixels past an edge. It is also the divisor that turns a release
        /// velocity into a per-frame step.
        /// </summary>
        private const double _bounce = 100;
        /// <summary>
        /// Tolerance for treating a zoom or translation as having reached its target.
        /// </summary>
        private const double EPSILON = 0.01;

        /// <summary>
        /// Horizontal drag offset shared by all three photo containers; ±_screenWidth means a full
        /// swipe to the neighbouring photo.
        /// </summary>
        private double _translateX;
        /// <summary>
        /// Vertical scroll offset of the current photo and comments. It is 0 at the top and goes
        /// negative down to _maxY.
        /// </summary>
        private double _translateY;
        /// <summary>
        /// Per-frame velocities set on release. Each frame multiplies them by _deceleration, and a
        /// value below 1 is zeroed.
        /// </summary>
        private double _horizontalVelocity;
        private double _verticalVelocity;
        /// <summary>
        /// True while a finger is down; the rendering loop does nothing then, so it cannot fight
        /// the finger.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Axis locked by the first delta of a drag in the non-magnified modes; null until that
        /// delta arrives.
        /// </summary>
        private Orientation? _draggingDirection;
        /// <summary>
        /// Step for settle animations. It starts at a fixed size when 0 and grows by
        /// 1/_deceleration each frame, so the snap speeds up; reset to 0 when a settle finishes.
        /// </summary>
        private double _stepOffset;
        private double _screenWidth;
        private double _screenHeight;
        private double _viewportWidth;
        private double _viewportHeight;
        /// <summary>
        /// Lowest allowed vertical offset (always ≤ 0): how far the photo and comments can scroll
        /// up so that the comments panel fits.
        /// </summary>
        private double _maxY;
        /// <summary>
        /// Set by the comment button so the rendering loop scrolls to _maxY; any one-picture drag
        /// clears it.
        /// </summary>
        private bool _scrollToBottom;
        private ApplicationBarIconButton _thumbUpButton;
        private ApplicationBarIconButton _commentButton;
        /// <summary>
        /// Zoom anchor as an offset from the photo's centre in unscaled photo coordinates;
        /// _zoomScreenPosition is where that point sits on the page.
        /// </summary>
        private Point _zoomCenter;
        private Point _zoomScreenPosition;
        private bool _pinching;
        /// <summary>
        /// Per-frame multiplier: 0.98 keeps 98% of the velocity each frame, and its inverse grows
        /// _stepOffset by about 2%.
        /// </summary>
        private double _deceleration = 0.98;
        private PhotoViewerMode _mode = PhotoViewerMode.OnePicture;
        /// <summary>
        /// Zoom at pinch start; each pinch delta multiplies it by the distance ratio rather than
        /// compounding on _zoom.
        /// </summary>
        private double _initialZoom = 1;
        private double _zoom = 1;
        /// <summary>
        /// Zoom the rendering loop eases toward; equal to _zoom when no zoom animation is pending.
        /// </summary>
        private double _targetZoom = 1;

        /// <summary>
        /// Magnified pans and zooms a single photo; OnePicture swipes between photos; Details is
        /// OnePicture with the comments shown and vertical scrolling.
        /// </summary>
        private enum PhotoViewerMode
        {
            Magnified,
            OnePicture,
            Details
        }

        /// <summary>
        /// Wires manipulation events for drag and swipe, a gesture listener for pinch, and double
        /// tap for zoom steps, and creates the two app bar buttons that UpdateSocialButtons later
        /// adds or removes.
        /// </summary>
        public PhotoViewer()
        {
            InitializeComponent();

            this.ManipulationStarted += OnManipulationStarted;
            this.ManipulationDelta += OnManipulationDelta;
            this.ManipulationCompleted += OnManipulationCompleted;
            this.DoubleTap += OnDoubleTap;

            var listener = C1.Phone.C1GestureService.GetGestureListener(this);

            listener.PinchStarted += OnPinchStarted;
            listener.PinchDelta += OnPinchDelta;
            listener.PinchCompleted += OnPinchCompleted;

            _thumbUpButton = new ApplicationBarIconButton();
            _thumbUpButton.Text = Obvovia.Phone.UI.Resources.ApplicationResources.LikeLabel;
            _thumbUpButton.IconUri = new Uri("/icons/appbar.thumb.up.add.png", UriKind.Relative);
            _thumbUpButton.Click += OnThumbUpButtonClick;

            _commentButton = new ApplicationBarIconButton();
            _commentButton.Text = Obvovia.Phone.UI.Resources.ApplicationResources.CommentLabel;
            _commentButton.IconUri = new Uri("/icons/appbar.message.png", UriKind.Relative);
            _commentButton.Click += OnCommentButtonClick;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            BackKeyPress += OnBackKeyPress;

            // Sets the view model before UpdateCurrentPhoto, because that call and CurrentPhoto
            // return nothing useful without it.
            DataContext = PhotoViewerViewModel.Instance;
            UpdateCurrentPhoto();
        }

        #region Page updated events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The frame callback runs only while the page is loaded. CompositionTarget.Rendering
            // is static, so it must be removed in OnUnloaded or it would keep firing for a page
            // that is gone.
            CompositionTarget.Rendering += OnRendering;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= OnRendering;
        }

        #endregion

        #region ViewModel

        public PhotoViewerViewModel ViewModel
        {
            get { return DataContext as PhotoViewerViewModel; }
        }

        public PhotoViewerPhoto CurrentPhoto
        {
            // Maps the view model's index onto one of the three recycled containers through
            // GetContainerFromIndex.
            get
            {
                if (ViewModel != null)
                    return GetContainerFromIndex(ViewModel.CurrentIndex);
                return null;
            }
        }

        #endregion

        #region Gestures

        /// <summary>
        /// Stops any inertia and records the pinch midpoint both relative to the photo centre and
        /// on the page. OnPinchDelta then keeps that photo point under the fingers.
        /// </summary>
        private void OnPinchStarted(object sender, C1.Phone.C1PinchStartedGestureEventArgs e)
        {
            _pinching = true;
            _initialZoom = _zoom;

            Point where = e.GetPosition(CurrentPhoto, 0.5);
            _zoomScreenPosition = e.GetPosition(this, 0.5);
            var x = where.X - CurrentPhoto.ActualWidth / 2;
            var y = where.Y - CurrentPhoto.ActualHeight / 2;
            _zoomCenter = new Point(x, y);

            _horizontalVelocity = 0;
            _verticalVelocity = 0;
        }

        /// <summary>
        /// Clamps zoom at 1 so a pinch cannot shrink the photo below fit. Translation puts the
        /// anchor back at its screen position and then adds the fingers' movement. Example: page
        /// 480×800, anchor on screen at (240,400), _zoomCenter (50,0), zoom 2, fingers not moved: x
        /// = 240−240−100 = −100.
        /// </summary>
        private void OnPinchDelta(object sender, C1.Phone.C1PinchGestureEventArgs e)
        {
            if (_pinching)
            {
                Point where = e.GetPosition(this, 0.5);
                _zoom = Math.Max(1, _initialZoom * e.DistanceRatio);
                _targetZoom = _zoom;
                var x = _zoomScreenPosition.X - ActualWidth / 2 - _zoomCenter.X * _zoom + (where.X - _zoomScreenPosition.X);
                var y = _zoomScreenPosition.Y - ActualHeight / 2 - _zoomCenter.Y * _zoom + (where.Y - _zoomScreenPosition.Y);

                // Zooming past 1.01 enters magnified mode. A non-magnified pinch that stays within
                // 1% of 1 falls back to the single-picture mode.
                if (_mode != PhotoViewerMode.Magnified && _zoom > 1.01)
                {
                    GoToMagnifiedMode();
                }
                else if (_mode != PhotoViewerMode.Magnified && _zoom >= .99 && _zoom <= 1.01)
                {
                    GoToOnePictureMode();
                }

                if (_mode == PhotoViewerMode.Magnified)
                {
                    var transform = CurrentPhoto.RenderTransform as CompositeTransform;
                    transform.ScaleX = _zoom;
                    transform.ScaleY = _zoom;
                    transform.TranslateX = x;
                    transform.TranslateY = y;
                }
            }
        }

        /// <summary>
        /// After a pinch, raises the photo's bitmap cache resolution to match the new zoom.
        /// </summary>
        private void OnPinchCompleted(object sender, C1.Phone.C1PinchGestureEventArgs e)
        {
            if (_pinching)
            {
                UpdateRenderAtScale();
                _pinching = false;
            }
        }

        /// <summary>
        /// Caps the cache scale so the larger side stays at most 2048 pixels. Example: an
        /// 800-pixel-tall photo allows 2048/800 = 2.56, so zoom 3 caches at 2.56 and zoom 2 at 2.
        /// </summary>
        private void UpdateRenderAtScale()
        {
            var maxBitmapRenderAtScale = 2048 / Math.Max(CurrentPhoto.ActualWidth, CurrentPhoto.ActualHeight);
            (CurrentPhoto.CacheMode as BitmapCache).RenderAtScale = Math.Min(maxBitmapRenderAtScale, _zoom);
        }

        /// <summary>
        /// Only taps on an image count. Each double tap below zoom 4 doubles the target (1→2→4),
        /// and the next one targets 1. The rendering loop animates the change around the tapped
        /// point.
        /// </summary>
        private void OnDoubleTap(object sender, GestureEventArgs e)
        {
            if (e.OriginalSource is Image)
            {
                _zoomScreenPosition = e.GetPosition(this);
                Point where = e.GetPosition(CurrentPhoto);
                var x = where.X - CurrentPhoto.ActualWidth / 2;
                var y = where.Y - CurrentPhoto.ActualHeight / 2;
                _zoomCenter = new Point(x, y);

                if (_zoom < 4)
                {
                    _targetZoom = _zoom * 2;
                    if (_mode == PhotoViewerMode.OnePicture || _mode == PhotoViewerMode.Details)
                        GoToMagnifiedMode();
                }
                else
                {
                    _targetZoom = 1;
                }
            }
        }

        /// <summary>
        /// Clears the axis lock so the next delta picks a new axis. Velocities are not reset during
        /// a pinch, which keeps pinch and drag events from clearing each other's state.
        /// </summary>
        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            _dragging = true;
            _draggingDirection = null;

            if (!_pinching)
            {
                _horizontalVelocity = 0;
                _verticalVelocity = 0;
            }
        }

        /// <summary>
        /// In the non-magnified modes one axis moves per drag: a vertical drag scrolls comments and
        /// enters Details, and a horizontal drag slides the carousel. Magnified mode pans the
        /// scaled photo instead.
        /// </summary>
        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (!_pinching)
            {
                if (_mode == PhotoViewerMode.OnePicture || _mode == PhotoViewerMode.Details)
                {
                    _scrollToBottom = false;
                    if (_draggingDirection == null)
                    {
                        // Axis picked from the first delta; equal components choose vertical.
                        _draggingDirection = Math.Abs(e.DeltaManipulation.Translation.X) > Math.Abs(e.DeltaManipulation.Translation.Y) ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
                    }

                    if (_draggingDirection == System.Windows.Controls.Orientation.Vertical && (_draggingDirection != null))
                    {
                        if (_mode == PhotoViewerMode.OnePicture)
                            GoToDetailsMode();
                        bool ignored;
                        // Clamps to the overscroll range during the drag; the edge flag matters
                        // only to inertia, so it is ignored here.
                        _translateY = ValidateY(_translateY + e.DeltaManipulation.Translation.Y, out ignored);
                        UpdateOnePictureTranslations();
                    }
                    else
                    {
                        bool ignored;
                        _translateX = ValidateX(_translateX + e.DeltaManipulation.Translation.X, out ignored);
                        UpdateOnePictureTranslations();
                    }
                }
                else if (_mode == PhotoViewerMode.Magnified)
                {
                    // Translation

                    var transform = CurrentPhoto.RenderTransform as CompositeTransform;
                    // Overhang is how far the scaled photo extends past the page on each side.
                    // Example: 480-wide photo, zoom 2, 480-wide page gives (960−480)/2 = 240, and
                    // a drag may overshoot to ±340.
                    var maxTranslateX = Math.Max(0, (CurrentPhoto.ActualWidth * _zoom - ActualWidth) / 2);
                    var maxTranslateY = Math.Max(0, (CurrentPhoto.ActualHeight * _zoom - ActualHeight) / 2);

                    // Delta is scaled by zoom so the pan keeps pace with the enlarged photo.
                    var translateX = transform.TranslateX + e.DeltaManipulation.Translation.X * _zoom;
                    var translateY = transform.TranslateY + e.DeltaManipulation.Translation.Y * _zoom;

                    transform.TranslateX = Math.Max(-maxTranslateX - _bounce, Math.Min(maxTranslateX + _bounce, translateX));
                    transform.TranslateY = Math.Max(-maxTranslateY - _bounce, Math.Min(maxTranslateY + _bounce, translateY));
                }
            }
        }

        /// <summary>
        /// Only inertial releases start motion. Velocity in pixels per second is divided by _bounce
        /// into a per-frame step, so 2000 px/s becomes 20 px per frame. In the non-magnified modes
        /// only the locked axis gets velocity, and a null axis counts as vertical.
        /// </summary>
        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (!_pinching && e.IsInertial)
            {
                if (_mode == PhotoViewerMode.Details || _mode == PhotoViewerMode.OnePicture)
                {
                    if (_draggingDirection == System.Windows.Controls.Orientation.Horizontal && (_draggingDirection != null))
                    {
                        _horizontalVelocity = e.FinalVelocities.LinearVelocity.X / _bounce;
                    }
                    else
                    {
                        _verticalVelocity = e.FinalVelocities.LinearVelocity.Y / _bounce;
                    }
                }
                else
                {
                    _horizontalVelocity = e.FinalVelocities.LinearVelocity.X / _bounce;
                    _verticalVelocity = e.FinalVelocities.LinearVelocity.Y / _bounce;
                }
            }

            _dragging = false;
        }

        /// <summary>
        /// Restores full interaction and enables the buttons. It does not hide the comments.
        /// </summary>
        private void GoToOnePictureMode()
        {
            _mode = PhotoViewerMode.OnePicture;
            OneImage.IsHitTestVisible = true;
            OneImage.Opacity = 1;

            _commentButton.IsEnabled = true;
            _thumbUpButton.IsEnabled = true;
        }

        /// <summary>
        /// Resets vertical scroll to 0 so that zooming out returns to the unscrolled photo, hides
        /// comments and editor, and disables the buttons while zoomed.
        /// </summary>
        private void GoToMagnifiedMode()
        {
            _mode = PhotoViewerMode.Magnified;

            _commentButton.IsEnabled = false;
            _thumbUpButton.IsEnabled = false;
            _translateY = 0;

            ViewModel.CommentsVisibility = Visibility.Collapsed;

            SetCommentsEditorVisibility(Visibility.Collapsed);
        }

        private void GoToDetailsMode()
        {
            _mode = PhotoViewerMode.Details;

            ViewModel.CommentsVisibility = Visibility.Visible;
        }

        #endregion

        #region Rendering

        /// <summary>
        /// One step of motion per frame, skipped while a finger is down so the drag handlers own
        /// the transforms.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            if (!_dragging)
            {
                if (_mode == PhotoViewerMode.OnePicture || _mode == PhotoViewerMode.Details)
                {
                    OnRenderingOnePicture();
                }
                else if (_mode == PhotoViewerMode.Magnified)
                {
                    OnRenderingMagnified();
                }
            }
        }

        /// <summary>
        /// Each frame applies the pan inertia, then eases zoom toward _targetZoom or pulls an
        /// overscrolled photo back inside the overhang. The frame at which both are settled ends
        /// the animation, and reaching zoom 1 leaves magnified mode.
        /// </summary>
        private void OnRenderingMagnified()
        {
            var transform = CurrentPhoto.RenderTransform as CompositeTransform;
            var translateX = transform.TranslateX;
            var translateY = transform.TranslateY;

            var imageWidthScaled = CurrentPhoto.ActualWidth * _zoom / 2;
            var imageHeightScaled = CurrentPhoto.ActualHeight * _zoom / 2;
            var frameWidthHalf = this.ActualWidth / 2;
            var frameHeightHalf = this.ActualHeight / 2;

            var maxTranslateX = Math.Max(0, imageWidthScaled - frameWidthHalf);
            var maxTranslateY = Math.Max(0, imageHeightScaled - frameHeightHalf);

            // Inertia effect

            if (_horizontalVelocity != 0 || _verticalVelocity != 0)
            {
                // Inertia may carry the photo past the overhang, but not past the _bounce
                // allowance.
                var originalTranslateX = transform.TranslateX;
                var originalTranslateY = transform.TranslateY;

                translateX = originalTranslateX + _horizontalVelocity * _zoom;
                translateY = originalTranslateY + _verticalVelocity * _zoom;

                translateX = Math.Max(-maxTranslateX - _bounce, Math.Min(maxTranslateX + _bounce, translateX));
                translateY = Math.Max(-maxTranslateY - _bounce, Math.Min(maxTranslateY + _bounce, translateY));

                // If the clamp stopped all movement on this axis (pinned at the bounce limit), the
                // velocity is dropped at once; otherwise it decays.
                if (Math.Round(originalTranslateX, 2) != Math.Round(translateX, 2))
                {
                    transform.TranslateX = translateX;
                    _horizontalVelocity *= _deceleration;
                    if (Math.Abs(_horizontalVelocity) < 1)
                        _horizontalVelocity = 0;
                }
                else
                {
                    _horizontalVelocity = 0;
                }

                if (Math.Round(originalTranslateY, 2) != Math.Round(translateY, 2))
                {
                    transform.TranslateY = translateY;
                    _verticalVelocity *= _deceleration;
                    if (Math.Abs(_verticalVelocity) < 1)
                        _verticalVelocity = 0;
                }
                else
                {
                    _verticalVelocity = 0;
                }
            }

            // Bounding

            if (translateX > maxTranslateX || translateX < -maxTranslateX ||
                translateY > maxTranslateY || translateY < -maxTranslateY || _targetZoom != _zoom)
            {
                // Pull-back step starts at 3 pixels and grows about 2% per frame, so the return
                // speeds up.
                if (_stepOffset == 0)
                {
                    _stepOffset = 3;
                }
                else
                {
                    _stepOffset *= 1 / _deceleration;
                }

                // Zooming

                if (Math.Abs(_targetZoom - _zoom) > EPSILON)
                {
                    // Moves a tenth of the remaining distance, never overshooting. Example: 1→2
                    // goes 1.1, 1.19, 1.271… until within EPSILON. Translation is then recomputed
                    // so the anchor stays fixed, and it is clamped to the overhang with no bounce
                    // allowance.
                    var intermediateZoom = _zoom + (_targetZoom - _zoom) / 10;
                    _zoom = _targetZoom > _zoom ? Math.Min(_targetZoom, intermediateZoom) : Math.Max(_targetZoom, intermediateZoom);
                    translateX = _zoomScreenPosition.X - ActualWidth / 2 - _zoomCenter.X * _zoom;
                    translateY = _zoomScreenPosition.Y - ActualHeight / 2 - _zoomCenter.Y * _zoom;
                    translateX = Math.Max(-maxTranslateX, Math.Min(maxTranslateX, translateX));
                    translateY = Math.Max(-maxTranslateY, Math.Min(maxTranslateY, translateY));
                }
                else
                {
                    // Bounce left & right

                    if (_horizontalVelocity == 0)
                    {
                        // An axis is pulled back only once its inertia has stopped. The step is
                        // scaled by zoom and cannot pass the edge.
                        if (translateX > maxTranslateX + EPSILON)
                        {
                            translateX = Math.Max(maxTranslateX, translateX - _stepOffset * _zoom);

                        }
                        else if (translateX < -maxTranslateX - EPSILON)
                        {
                            translateX = Math.Min(-maxTranslateX, translateX + _stepOffset * _zoom);
                        }
                    }

                    // Bounce up & down

                    if (_verticalVelocity == 0)
                    {
                        if (translateY > maxTranslateY + EPSILON)
                        {
                            translateY = Math.Max(maxTranslateY, translateY - _stepOffset * _zoom);

                        }
                        else if (translateY < -maxTranslateY - EPSILON)
                        {
                            translateY = Math.Min(-maxTranslateY, translateY + _stepOffset * _zoom);
                        }
                    }
                }

                // Snaps near-1 zoom to exactly 1 so the zoom == 1 check below can return to
                // single-picture mode.
                if (_zoom < 1.01) _zoom = 1;

                transform.TranslateX = translateX;
                transform.TranslateY = translateY;
                transform.ScaleX = _zoom;
                transform.ScaleY = _zoom;

                // Everything is within bounds and zoom is done: snap zoom to the target, refresh
                // the cache scale and, at zoom 1, leave magnified mode.
                if (translateX >= -maxTranslateX && translateX <= maxTranslateX &&
                    translateY >= -maxTranslateY && translateY <= maxTranslateY &&
                     Math.Abs(_targetZoom - _zoom) < EPSILON)
                {

                    _stepOffset = 0;

                    _zoom = _targetZoom;
                    UpdateRenderAtScale();

                    if (_zoom == 1)
                        GoToOnePictureMode();
                }
            }
        }
        /// <summary>
        /// One branch runs per frame, in priority order: horizontal inertia, vertical inertia,
        /// horizontal snap, vertical overscroll return, then scroll to bottom. The shared offsets
        /// are written back and the containers are repositioned.
        /// </summary>
        private void OnRenderingOnePicture()
        {
            var translateX = _translateX;
            var translateY = _translateY;

            // Inertia effect

            if (_horizontalVelocity != 0)
            {
                _verticalVelocity = 0;
                translateX += _horizontalVelocity;

                bool isInTheEdge;
                _translateX = ValidateX(translateX, out isInTheEdge);
                if (isInTheEdge)
                {
                    _horizontalVelocity = 0;
                    // Crossing an edge moves the index against the offset's sign: dragging right
                    // (positive) goes to the previous photo. Example: index 3 reaching
                    // +_screenWidth gives 3−1 = 2. At the first or last photo the clamp leaves the
                    // index unchanged, and the snap branch returns the offset to 0.
                    var newIndex = Math.Max(0, Math.Min(ViewModel.PhotosCount - 1, ViewModel.CurrentIndex - Math.Sign(translateX)));
                    if (newIndex != ViewModel.CurrentIndex)
                    {
                        ViewModel.CurrentIndex = newIndex;
                        _translateX = 0;
                        _translateY = 0;
                        UpdateCurrentPhoto();
                    }
                }
                else
                {
                    _horizontalVelocity *= _deceleration;
                    if (Math.Abs(_horizontalVelocity) < 1)
                        _horizontalVelocity = 0;
                }
            }
            else if (_verticalVelocity != 0)
            {
                _horizontalVelocity = 0;
                translateY += _verticalVelocity;

                bool isInTheEdge;
                _translateY = ValidateY(translateY, out isInTheEdge);
                if (isInTheEdge)
                {
                    _verticalVelocity = 0;
                }
                else
                {
                    _verticalVelocity *= _deceleration;
                    if (Math.Abs(_verticalVelocity) < 1)
                        _verticalVelocity = 0;
                }
            }
            else if (translateX != 0)
            {
                // Snap starts at 5 pixels per frame and grows. Past half the screen width the
                // swipe completes to ±_screenWidth; otherwise it springs back to 0. Example: width
                // 480 and offset 300 (>240) goes on to 480; offset −100 returns to 0.
                if (_stepOffset == 0)
                {
                    _stepOffset = 5;
                }
                else
                {
                    _stepOffset *= 1 / _deceleration;
                }

                if (translateX > _screenWidth / 2)
                    translateX = Math.Min(_screenWidth, translateX + _stepOffset);
                else if (translateX < -_screenWidth / 2)
                    translateX = Math.Max(-_screenWidth, translateX - _stepOffset);
                else if (Math.Sign(translateX) > 0)
                    translateX = Math.Max(0, translateX - _stepOffset);
                else
                    translateX = Math.Min(0, translateX + _stepOffset);

                _translateX = translateX;

                // Reached a full screen: the clamp makes the offset exactly ±_screenWidth, so the
                // exact comparison holds. Switch to the neighbour and reset both offsets.
                if (Math.Abs(translateX) == _screenWidth)
                {
                    _stepOffset = 0;
                    ViewModel.CurrentIndex = Math.Max(0, Math.Min(ViewModel.PhotosCount - 1, ViewModel.CurrentIndex - Math.Sign(translateX)));
                    _translateX = 0;
                    _translateY = 0;
                    UpdateCurrentPhoto();
                }
                else if (translateX == 0)
                {
                    _stepOffset = 0;
                }
            }
            else if (translateY > 0 || translateY < _maxY)
            {
                // Returns overscroll above the top or below _maxY into range, then resets the step
                // once inside.
                if (_stepOffset == 0)
                {
                    _stepOffset = 5;
                }
                else
                {
                    _stepOffset *= 1 / _deceleration;
                }

                if (translateY < _maxY)
                    translateY = Math.Min(_maxY, translateY + _stepOffset);
                else if (translateY > 0)
                    translateY = Math.Max(0, translateY - _stepOffset);
                _translateY = translateY;

                if (translateY <= 0 && translateY >= _maxY)
                {
                    _stepOffset = 0;
                }
            }
            else if (_scrollToBottom && translateY != _maxY)
            {
                // Comment-button scroll: starts at 50 pixels per frame and stops exactly at _maxY
                // because of the Min/Max clamps.
                if (_stepOffset == 0)
                {
                    _stepOffset = 50;
                }
                else
                {
                    _stepOffset *= 1 / _deceleration;
                }

                if (translateY < _maxY)
                    translateY = Math.Min(_maxY, translateY + _stepOffset);
                else if (translateY > _maxY)
                    translateY = Math.Max(_maxY, translateY - _stepOffset);
                _translateY = translateY;

                if (translateY == _maxY)
                {
                    _stepOffset = 0;
                }
            }

            UpdateOnePictureTranslations();
        }

        /// <summary>
        /// Limits the horizontal offset and reports whether a hard limit was hit. At the first
        /// photo it can go right only to +_bounce, and at the last only left to −_bounce; elsewhere
        /// the limit is one screen width. With a single photo both edge rules apply.
        /// </summary>
        private double ValidateX(double x, out bool isInTheEdge)
        {
            if (ViewModel.CurrentIndex == 0 && x >= _bounce)
            {
                x = _bounce;
                isInTheEdge = true;
            }
            else if (ViewModel.CurrentIndex == ViewModel.PhotosCount - 1 && x <= -_bounce)
            {
                x = -_bounce;
                isInTheEdge = true;
            }
            else if (Math.Abs(x) >= _screenWidth)
            {
                x = _screenWidth * Math.Sign(x);
                isInTheEdge = true;
            }
            else
            {
                isInTheEdge = false;
            }

            return x;
        }

        /// <summary>
        /// Allowed range is [_maxY − _bounce, _bounce]; beyond it the value is clamped and the edge
        /// is flagged so vertical inertia stops.
        /// </summary>
        private double ValidateY(double y, out bool isInTheEdge)
        {
            if (y > _bounce)
            {
                y = _bounce;
                isInTheEdge = true;
            }

            else if (y < _maxY - _bounce)
            {
                y = (_maxY) - _bounce;
                isInTheEdge = true;
            }
            else
            {
                isInTheEdge = false;
            }

            return y;
        }

        /// <summary>
        /// Places each container at its slot (sign × screen width, from the view model) plus the
        /// drag offset. Only the current photo scrolls vertically. The comments panel follows
        /// horizontally, at an offset of half the screen plus half the photo height: screen 800,
        /// photo 480 gives 400 + 240 = 640, before scrolling.
        /// </summary>
        private void UpdateOnePictureTranslations()
        {
            if (ViewModel != null)
            {
                (FirstPhoto.RenderTransform as CompositeTransform).TranslateX = _screenWidth * ViewModel.FirstPhotoSign + _translateX;
                (FirstPhoto.RenderTransform as CompositeTransform).TranslateY = 0;
                (SecondPhoto.RenderTransform as CompositeTransform).TranslateX = _screenWidth * ViewModel.SecondPhotoSign + _translateX;
                (SecondPhoto.RenderTransform as CompositeTransform).TranslateY = 0;
                (ThirdPhoto.RenderTransform as CompositeTransform).TranslateX = _screenWidth * ViewModel.ThirdPhotoSign + _translateX;
                (ThirdPhoto.RenderTransform as CompositeTransform).TranslateY = 0;
                (CurrentPhoto.RenderTransform as CompositeTransform).TranslateY = _translateY;
                (CommentsPanel.RenderTransform as TranslateTransform).X = _translateX;
                (CommentsPanel.RenderTransform as TranslateTransform).Y = _translateY + (_screenHeight + CurrentPhoto.ActualHeight) / 2;
            }
        }

        #endregion

        #region Updates

        /// <summary>
        /// Called at construction and after each index change. It returns to single-picture mode,
        /// hides comments and the editor, rebinds the buttons to the new photo and recomputes the
        /// scroll limit.
        /// </summary>
        private void UpdateCurrentPhoto()
        {
            _mode = PhotoViewerMode.OnePicture;

            if (ViewModel != null)
            {
                ViewModel.CommentsVisibility = Visibility.Collapsed;
                SetCommentsEditorVisibility(Visibility.Collapsed);
                UpdateSocialButtons();
                UpdateMaxY();
            }
        }

        private void UpdateMaxY()
        {
            // Scroll limit is how far the comments plus the lower half of the photo extend past
            // the visible area. Example: screen 800, viewport 800, photo 480, comments 500 gives
            // 500+240−400 = 340, so _maxY = −340. A viewport of 500 subtracts 300 more from the
            // visible half, so _maxY = −640. If everything fits, the limit is 0.
            _maxY = -Math.Max(0, CommentsPanel.ActualHeight + CurrentPhoto.ActualHeight / 2 - (_screenHeight / 2 - (_screenHeight - _viewportHeight)));
        }

        private PhotoViewerPhoto GetContainerFromIndex(int index)
        {
            // Index 3k, 3k+1 and 3k+2 reuse the first, second and third container. Example: index
            // 4 → 1 → SecondPhoto, and −1 → 2 → ThirdPhoto. The +3 covers −1 only; smaller
            // negatives fall to the default.
            switch ((index + 3) % 3)
            {
                case 0:
                    return FirstPhoto;
                case 1:
                    return SecondPhoto;
                case 2:
                    return ThirdPhoto;
            }

            return FirstPhoto;
        }

        /// <summary>
        /// Bound to the current photo's ThumbUp, so any change to it reaches the like button
        /// through this callback.
        /// </summary>
        internal static readonly DependencyProperty ThumbUpProperty =
            DependencyProperty.Register("ThumbUp", typeof(bool?), typeof(PhotoViewer),
            new PropertyMetadata(null,
            (d, a) =>
            {
                var page = d as PhotoViewer;
                page.UpdateThumbUpButton();
            })
            );

        /// <summary>
        /// Bound to the current photo's comment count so the comment icon tracks added comments.
        /// </summary>
        internal static readonly DependencyProperty CommentsCountProperty =
            DependencyProperty.Register("CommentsCount", typeof(int?), typeof(PhotoViewer),
            new PropertyMetadata(null,
            (d, a) =>
            {
                var page = d as PhotoViewer;
                page.UpdateCommentButton();
            })
            );

        /// <summary>
        /// Rebinds both properties to the current photo on each call. Each button is added or
        /// removed per the view model's permissions, and the Contains checks keep it from being
        /// added twice.
        /// </summary>
        private void UpdateSocialButtons()
        {
            if (ViewModel != null && ViewModel.ThumbingUpEnabled())
            {

                SetBinding(ThumbUpProperty, new Binding("ThumbUp") { Source = ViewModel.CurrentPhoto });
                // A null ThumbUp means the like state is unknown, so the button stays disabled.
                _thumbUpButton.IsEnabled = ViewModel.CurrentPhoto.ThumbUp != null;
                if (!ApplicationBar.Buttons.Contains(_thumbUpButton)) ApplicationBar.Buttons.Add(_thumbUpButton);
            }
            else
            {
                if (ApplicationBar.Buttons.Contains(_thumbUpButton)) ApplicationBar.Buttons.Remove(_thumbUpButton);
            }

            if (ViewModel != null && ViewModel.AddingCommentsEnabled())
            {
                SetBinding(CommentsCountProperty, new Binding("Comments.Count") { Source = ViewModel.CurrentPhoto });
                UpdateCommentButton();
                if (!ApplicationBar.Buttons.Contains(_commentButton)) ApplicationBar.Buttons.Add(_commentButton);
            }
            else
            {
                if (ApplicationBar.Buttons.Contains(_commentButton)) ApplicationBar.Buttons.Remove(_commentButton);
            }
        }

        private void UpdateThumbUpButton()
        {
            // True shows the remove-like icon; false or null shows the add icon, and null also
            // disables the button.
            var thumbUpValue = (bool?)GetValue(ThumbUpProperty);
            _thumbUpButton.IsEnabled = thumbUpValue != null;

            if (thumbUpValue != null && thumbUpValue.Value)
            {
                _thumbUpButton.IconUri = new Uri("/icons/appbar.thumb.up.minus.png", UriKind.Relative);
            }
            else
            {
                _thumbUpButton.IconUri = new Uri("/icons/appbar.thumb.up.add.png", UriKind.Relative);
            }
        }

        private void UpdateCommentButton()
        {
            // Buckets: 100+, 50+, 20+, 10+, 5+, then exact 4 to 1, and 0 shows the add-comment
            // icon. Example: 37 → plus20 icon. A null count fails every comparison and gets the
            // plain icon.
            var commentsCount = (int?)GetValue(CommentsCountProperty);

            if (commentsCount >= 100 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.plus100.png", UriKind.Relative);
            }
            else if (commentsCount >= 50 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.plus50.png", UriKind.Relative);
            }
            else if (commentsCount >= 20 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.plus20.png", UriKind.Relative);
            }
            else if (commentsCount >= 10 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.plus10.png", UriKind.Relative);
            }
            else if (commentsCount >= 5 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.plus5.png", UriKind.Relative);
            }
            else if (commentsCount == 4 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.4.png", UriKind.Relative);
            }
            else if (commentsCount == 3 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.3.png", UriKind.Relative);
            }
            else if (commentsCount == 2 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.2.png", UriKind.Relative);
            }
            else if (commentsCount == 1 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.1.png", UriKind.Relative);
            }
            else if (commentsCount == 0 && commentsCount != null)
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.plus.png", UriKind.Relative);
            }
            else
            {
                _commentButton.IconUri = new Uri("/icons/appbar.message.png", UriKind.Relative);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Screen size drives the carousel slot width and the comments offset, so the containers
        /// are repositioned at once.
        /// </summary>
        private void OnScreenSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _screenWidth = e.NewSize.Width;
            _screenHeight = e.NewSize.Height;
            UpdateOnePictureTranslations();
        }

        private void OnViewportSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only stored; takes effect at the next UpdateMaxY.
            _viewportWidth = e.NewSize.Width;
            _viewportHeight = e.NewSize.Height;
        }

        private void OnCommentsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMaxY();
        }

        private void OnThumbUpButtonClick(object sender, EventArgs e)
        {
            // Toggles only a known like state. The icon refreshes through the ThumbUp binding
            // callback, not here.
            var value = ViewModel.CurrentPhoto.ThumbUp;
            if (value != null)
            {
                ViewModel.CurrentPhoto.ThumbUp = !value;
            }
        }

        private void OnCommentButtonClick(object sender, EventArgs e)
        {
            // Opens comments with the editor and focus, then asks the rendering loop to scroll to
            // the bottom of the comments.
            if (_mode != PhotoViewerMode.Details)
            {
                this.GoToDetailsMode();
            }

            ViewModel.CommentsVisibility = Visibility.Visible;
            SetCommentsEditorVisibility(Visibility.Visible);
            CommentBox.Focus();
            _scrollToBottom = true;
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // Back first zooms out to 1 from magnified mode, or closes an open comment editor. In
            // either case navigation is cancelled; otherwise back behaves normally.
            if (_mode == PhotoViewerMode.Magnified)
            {
                _targetZoom = 1;
                e.Cancel = true;
            }
            else if (_mode == PhotoViewerMode.Details && this.ViewModel.CommentEditorVisibility == Visibility.Visible)
            {
                SetCommentsEditorVisibility(Visibility.Collapsed);
                e.Cancel = true;
            }
        }

        private void OnCommentBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits the comment when the command allows it.
            if (e.Key == Key.Enter && ViewModel.AddCommentCommand.CanExecute(null))
            {
                ViewModel.AddCommentCommand.Execute(null);
            }
        }

        private void OnCommentBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the editor open when focus moves to the add button or a comment is being
            // committed, so the editor is not collapsed during a submit.
            if (FocusManager.GetFocusedElement() != AddCommentButton && !ViewModel.IsCommitingComment)
            {
                SetCommentsEditorVisibility(Visibility.Collapsed);
            }
        }

        private void SetCommentsEditorVisibility(Visibility visibility)
        {
            ViewModel.CommentEditorVisibility = visibility;
            // Forces layout so that the comments panel's ActualHeight reflects the new visibility
            // before UpdateMaxY reads it.
            UpdateLayout();
            UpdateMaxY();
        }
        #endregion
    }
}
