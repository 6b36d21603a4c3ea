using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obvovia.Phone.Views
{
    public partial class Form : UserControl
    {
        Action _completed;

        public Form()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        public void CloseAnimation(Action completed)
        {
            // Only one action is held, so starting either animation before the other finishes
            // drops the earlier action.
            _completed = completed;
            ((Storyboard)this.Resources["ForwardOut"]).Begin();
        }

        public void OpenAnimation(Action completed)
        {
            _completed = completed;
            ((Storyboard)this.Resources["ForwardIn"]).Begin();
        }

        private void DoubleAnimationUsingKeyFrames_Completed(object sender, EventArgs e)
        {
            if(_completed != null)
            {
                // Cleared before the call, so an action that starts another animation from inside
                // the callback keeps its new action; the latest action also replaces any pending
                // one.
                var completed = _completed;
                _completed = null;
                completed();
            }
        }
    }
}
