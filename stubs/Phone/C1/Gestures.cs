// Stand-in for C1's gesture service and list viewer (C1.Phone: C1GestureService,
// C1GestureListener, the pinch arguments, C1ListViewer; and the C1.Phone.FileExplorer namespace
// the app imports). The host raises a pinch on an element's listener: started, one delta at the
// given distance ratio, completed. The list viewer is a content control.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace C1.Phone
{
    public static class C1GestureService
    {
        private static readonly ConditionalWeakTable<UIElement, C1GestureListener> _listeners = new ConditionalWeakTable<UIElement, C1GestureListener>();

        public static C1GestureListener GetGestureListener(UIElement element)
        {
            return _listeners.GetValue(element, e => new C1GestureListener());
        }

        /// <summary>
        /// Host side: the element's listener, or null when nothing asked for one.
        /// </summary>
        internal static C1GestureListener FindGestureListener(UIElement element)
        {
            C1GestureListener listener;
            return _listeners.TryGetValue(element, out listener) ? listener : null;
        }
    }

    public class C1GestureListener
    {
        public event EventHandler<C1PinchStartedGestureEventArgs> PinchStarted;

        public event EventHandler<C1PinchGestureEventArgs> PinchDelta;

        public event EventHandler<C1PinchGestureEventArgs> PinchCompleted;

        /// <summary>
        /// Host side: two fingers around the centre of the element move apart (ratio above 1) or
        /// together (below 1).
        /// </summary>
        internal void RaisePinch(Point center, double distanceRatio)
        {
            var started = PinchStarted;
            if (started != null) started(this, new C1PinchStartedGestureEventArgs(center));
            var delta = PinchDelta;
            if (delta != null) delta(this, new C1PinchGestureEventArgs(center, distanceRatio));
            var completed = PinchCompleted;
            if (completed != null) completed(this, new C1PinchGestureEventArgs(center, distanceRatio));
        }
    }

    public class C1PinchStartedGestureEventArgs : EventArgs
    {
        private readonly Point _center;

        public C1PinchStartedGestureEventArgs(Point center)
        {
            _center = center;
        }

        /// <summary>
        /// No layout: the point between the two fingers, whatever the element; the ratio picks
        /// that point (0.5 is half way).
        /// </summary>
        public Point GetPosition(UIElement relativeTo, double ratio)
        {
            return _center;
        }
    }

    public class C1PinchGestureEventArgs : C1PinchStartedGestureEventArgs
    {
        public C1PinchGestureEventArgs(Point center, double distanceRatio)
            : base(center)
        {
            DistanceRatio = distanceRatio;
        }

        public double DistanceRatio { get; private set; }
    }

    public class C1ListViewer : ContentControl
    {
    }
}

namespace C1.Phone.FileExplorer
{
    internal static class NamespaceHolder
    {
    }
}
