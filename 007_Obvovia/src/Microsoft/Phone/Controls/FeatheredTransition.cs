/*
 * A page transition that, when begun, fills its storyboard with the turnstile-feather animation
 * for the stored mode and optional start time, then runs the base transition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    public class FeatheredTransition : Transition
    {
        private TurnstileFeatherTransitionMode _mode;
        private TimeSpan? _beginTime;
        public FeatheredTransition(UIElement element, Storyboard storyboard, TurnstileFeatherTransitionMode mode, TimeSpan? beginTime) : base(element, storyboard)
        {
            _mode = mode;
            _beginTime = beginTime;
        }

        public override void Begin()
        {
            // Composing comes before base.Begin so that the storyboard already holds the feather
            // animations when the base transition starts it.
            TurnstileFeatherEffect.ComposeStoryboard(this.Storyboard, _beginTime, _mode);
            base.Begin();
        }

    }
}
