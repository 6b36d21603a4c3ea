using System;
using System.Windows;
using Microsoft.Phone;
using Xunit;

namespace Obvovia.Tests.Platform
{
    /// <summary>
    /// The phone as a test sets it: it counts the times the app closed. Tests that set
    /// PhoneHost.Host are in this collection, so they don't run at once.
    /// </summary>
    public class PhoneHostDouble : IPhoneHost
    {
        public const string Collection = "Phone host";

        public int Exits;

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button)
        {
            return MessageBoxResult.Cancel;
        }

        public string ChoosePhoto()
        {
            return null;
        }

        public void OpenWebBrowser(Uri uri)
        {
        }

        public void OpenMarketplace(string page)
        {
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
