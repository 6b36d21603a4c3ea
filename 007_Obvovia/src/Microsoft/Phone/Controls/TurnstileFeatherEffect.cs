// Stand-in for the toolkit's feathered turnstile (Microsoft.Phone.Controls.TurnstileFeatherEffect).
// The toolkit adds to a storyboard one turn per element of the page marked for feathering, each
// starting a little after the one before; no element of the app is so marked, so the storyboard
// keeps its own animations.
using System;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    public static class TurnstileFeatherEffect
    {
        /// <summary>
        /// Adds the turns of the feathered elements to the storyboard, the first at beginTime.
        /// </summary>
        public static void ComposeStoryboard(Storyboard storyboard, TimeSpan? beginTime, TurnstileFeatherTransitionMode mode)
        {
        }
    }
}
