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
                _completed();
                // Clearing after the call means an action that starts another animation from
                // inside the callback has its new action wiped; the latest action also replaces
                // any pending one.
                _completed = null;
            }
        }
    }
}
