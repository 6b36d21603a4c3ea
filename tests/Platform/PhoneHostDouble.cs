using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone;
using Xunit;

namespace Obvovia.Tests.Platform
{
    /// <summary>
    /// The phone as a test sets it: the answers it gives and what it was asked. Tests that set
    /// PhoneHost.Host are in this collection, so they don't run at once.
    /// </summary>
    public class PhoneHostDouble : IPhoneHost
    {
        public const string Collection = "Phone host";

        public MessageBoxResult Answer = MessageBoxResult.Cancel;
        public string Photo;
        public List<string> Shown = new List<string>();
        public int Exits;

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
        {
            Shown.Add(caption + ": " + text + " " + button);
            return Answer;
        }

        public string ChoosePhoto()
        {
            return Photo;
        }

        public void OpenWebBrowser(Uri uri)
        {
            Shown.Add("browser " + uri.AbsoluteUri);
        }

        public void OpenMarketplace(string page)
        {
            Shown.Add("store " + page);
        }

        public void Exit()
        {
            Exits++;
        }
    }

    [CollectionDefinition(PhoneHostDouble.Collection, DisableParallelization = true)]
    public class PhoneHostCollection
    {
    }
}
