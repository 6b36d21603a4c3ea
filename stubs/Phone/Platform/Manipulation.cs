// Stand-in for the phone platform's drag, flick and double-tap input (System.Windows.Input
// manipulation events and UIElement.DoubleTap), the render loop (CompositionTarget.Rendering)
// and an element's bitmap cache (System.Windows.Media.BitmapCache). The host raises the
// manipulation events and DoubleTap on the element the user drags or taps; they bubble up its
// parents until a handler sets Handled. Rendering is raised once a dispatcher turn while someone
// listens.
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Input
{
    public sealed class ManipulationDelta
    {
        public ManipulationDelta(Point translation)
        {
            Translation = translation;
            Scale = new Point(1, 1);
        }

        public Point Translation { get; private set; }

        public Point Scale { get; private set; }
    }

    public sealed class ManipulationVelocities
    {
        public ManipulationVelocities(Point linearVelocity)
        {
            LinearVelocity = linearVelocity;
        }

        public Point LinearVelocity { get; private set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public Point ManipulationOrigin { get; internal set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDeltaEventArgs(ManipulationDelta delta, ManipulationDelta cumulative, bool isInertial)
        {
            DeltaManipulation = delta;
            CumulativeManipulation = cumulative;
            IsInertial = isInertial;
        }

        public bool Handled { get; set; }

        public ManipulationDelta DeltaManipulation { get; private set; }

        public ManipulationDelta CumulativeManipulation { get; private set; }

        public bool IsInertial { get; private set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationCompletedEventArgs(ManipulationDelta total, ManipulationVelocities finalVelocities, bool isInertial)
        {
            TotalManipulation = total;
            FinalVelocities = finalVelocities;
            IsInertial = isInertial;
        }

        public bool Handled { get; set; }

        public ManipulationDelta TotalManipulation { get; private set; }

        public ManipulationVelocities FinalVelocities { get; private set; }

        public bool IsInertial { get; private set; }
    }
}

namespace System.Windows
{
    public abstract partial class UIElement
    {
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event EventHandler<GestureEventArgs> DoubleTap;

        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), new PropertyMetadata(null));

        public CacheMode CacheMode
        {
            get { return (CacheMode)GetValue(CacheModeProperty); }
            set { SetValue(CacheModeProperty, value); }
        }

        /// <summary>
        /// Host side: a drag by (x, y) on this element, then released with that speed (pixels a
        /// second): started, one delta, completed, each bubbling up the parents.
        /// </summary>
        internal void RaiseDrag(double x, double y, double velocityX, double velocityY)
        {
            var translation = new ManipulationDelta(new Point(x, y));
            Bubble(new ManipulationStartedEventArgs { OriginalSource = this }, e => e.Handled, u => u.ManipulationStarted);
            Bubble(new ManipulationDeltaEventArgs(translation, translation, false) { OriginalSource = this }, e => e.Handled, u => u.ManipulationDelta);
            Bubble(new ManipulationCompletedEventArgs(translation, new ManipulationVelocities(new Point(velocityX, velocityY)), velocityX != 0 || velocityY != 0) { OriginalSource = this }, e => e.Handled, u => u.ManipulationCompleted);
        }

        /// <summary>
        /// Host side: a double tap on this element.
        /// </summary>
        internal void RaiseDoubleTap()
        {
            Bubble(new GestureEventArgs { OriginalSource = this }, e => e.Handled, u => u.DoubleTap);
        }

        private void Bubble<T>(T e, Func<T, bool> handled, Func<UIElement, EventHandler<T>> handler)
        {
            for (UIElement element = this; element != null && !handled(e); element = element.VisualParent)
            {
                var h = handler(element);
                if (h != null)
                    h(element, e);
            }
        }
    }
}

namespace System.Windows.Media
{
    public abstract class CacheMode : DependencyObject
    {
    }

    public sealed class BitmapCache : CacheMode
    {
        public double RenderAtScale { get; set; } = 1.0;
    }

    public static class CompositionTarget
    {
        private static EventHandler _rendering;

        public static event EventHandler Rendering
        {
            add { lock (typeof(CompositionTarget)) _rendering += value; }
            remove { lock (typeof(CompositionTarget)) _rendering -= value; }
        }

        /// <summary>
        /// Called by the dispatcher once a turn: raises Rendering when someone listens and
        /// returns whether it did.
        /// </summary>
        internal static bool RaiseRendering()
        {
            var handler = _rendering;
            if (handler == null) return false;
            handler(null, EventArgs.Empty);
            return true;
        }
    }
}
