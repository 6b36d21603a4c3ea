/*
 * Holds one shared form's state: a caption, a content object with its template, and OK and Cancel
 * commands whose execution raises the matching event. Callers set these and subscribe through
 * Instance before showing the form.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Obvovia.Phone.Common;

namespace Obvovia.Phone
{
    public class FormViewModel : BaseViewModel
    {

        #region Singleton
        private static FormViewModel _instance;

        /// <summary>
        /// Created on the first read and reused after that, so every caller shares the same
        /// properties and event handlers.
        /// </summary>
        public static FormViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FormViewModel();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Private, so Instance is the only way to get the object.
        /// </summary>
        private FormViewModel()
        {
            // Setup commands.
            this.OKCommand = new DelegateCommand(ExecuteOK);
            this.CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public string Caption { get; set; }
        public object FormContent { get; set; }
        public DataTemplate FormContentTemplate { get; set; }
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }


        public event EventHandler OK;
        public event EventHandler Cancel;

        public string OKLabel
        {
            get
            {
                // ToLower uses the current culture, so the casing follows the device's language
                // rules.
                return Obvovia.Phone.FileExplorer.Resources.GlobalResources.OKLabel.ToLower();
            }
        }

        public string CancelLabel
        {
            get
            {
                return Obvovia.Phone.FileExplorer.Resources.GlobalResources.CancelLabel.ToLower();
            } 
        }

        void ExecuteOK(object o)
        {
            // With no subscriber, running the command does nothing.
            if (OK != null)
            {
                // Raise event.
                OK(this, new EventArgs());
            }
        }

        void ExecuteCancel(object o)
        {
            if (Cancel != null)
            {
                // Raise event.
                Cancel(this, new EventArgs());
            }
        }
    }
}
