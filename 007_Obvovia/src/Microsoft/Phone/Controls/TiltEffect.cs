// Stand-in for the toolkit's tilt effect (Microsoft.Phone.Controls.TiltEffect): which element
// types tilt when pressed, and in which part of the tree the effect is on. The platform stand-in
// draws nothing, so a press tilts nothing to be seen.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public class TiltEffect : DependencyObject
    {
        private static readonly List<Type> _tiltableItems = new List<Type>();

        /// <summary>
        /// Whether pressed items below the element tilt.
        /// </summary>
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), new PropertyMetadata(false));

        /// <summary>
        /// The element types that tilt when pressed.
        /// </summary>
        public static List<Type> TiltableItems
        {
            get { return _tiltableItems; }
        }

        /// <summary>
        /// Whether the tilt returns with a logarithmic ease instead of a linear one.
        /// </summary>
        public static bool UseLogarithmicEase { get; set; }

        public static void SetIsTiltEnabled(DependencyObject source, bool value)
        {
            source.SetValue(IsTiltEnabledProperty, value);
        }
    }
}
