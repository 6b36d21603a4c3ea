// Stand-in for the toolkit's storyboard transition (Microsoft.Phone.Controls.Transition): it
// plays its storyboard on its element; Completed is the storyboard's.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A transition that runs a storyboard aimed at one element.
    /// </summary>
    public class Transition : ITransition
    {
        private UIElement _element;

        public Transition(UIElement element, Storyboard storyboard)
        {
            _element = element;
            Storyboard = storyboard;
            Storyboard.SetTarget(storyboard, element);
        }

        /// <summary>
        /// The storyboard played; derived transitions may add to it before it begins.
        /// </summary>
        public Storyboard Storyboard { get; private set; }

        public event EventHandler Completed
        {
            add { Storyboard.Completed += value; }
            remove { Storyboard.Completed -= value; }
        }

        public virtual void Begin()
        {
            Storyboard.Begin();
        }

        public void Stop()
        {
            Storyboard.Stop();
        }
    }
}
