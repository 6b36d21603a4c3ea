/*
 * Supplies fixed sample values for a properties form: a caption, a directory view model as
 * content, the shared form template, and the OK and Cancel labels from GlobalResources.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone
{
    public class FakeFormViewModel
    {
        public FakeFormViewModel()
        {
        }

        public string Caption
        {
            get
            {
                return "Properties";
            }
        }

        /// <summary>
        /// Builds a new FakeDirectory and view model on every read, so each binding gets a fresh
        /// object rather than a shared one.
        /// </summary>
        public Object FormContent
        {
            get
            {
                var item = new FakeDirectory { Name = "Mis documentos" };
                return new FakeDirectoryViewModel { Data = item };
            }
        }

        public System.Windows.DataTemplate FormContentTemplate
        {
            // The as cast gives null if the FormTemplate entry is not a DataTemplate.
            get { return VisualsManager.GetGenericDictionary()["FormTemplate"] as System.Windows.DataTemplate; }
        }

        public ICommand OKCommand
        {
            get
            {
                return null;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return null;
            }
        }

        public string OKLabel
        {
            get { return GlobalResources.OKLabel; }
        }

        public string CancelLabel
        {
            get { return GlobalResources.CancelLabel; }
        }
    }
}
