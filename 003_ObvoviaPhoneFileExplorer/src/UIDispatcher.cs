/*
 * Runs actions on the UI thread of the given dependency object. The action is called at once when
 * the caller is already on that thread, and queued on that object's dispatcher otherwise.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileExplorer
{
    public class UIDispatcher : IDispatcher
    {
        Dispatcher _dispatcher;
        DependencyObject _dependencyObject;

        public UIDispatcher(DependencyObject dependencyObject)
        {
            _dependencyObject = dependencyObject;
        }

        public void BeginInvoke(Action action)
        {
            if (_dependencyObject == null)
            {
                _dispatcher.BeginInvoke(action);
            }
            else
            {
                // On the UI thread the action runs synchronously, before BeginInvoke returns, so
                // callers must not assume the action is deferred.
                if (_dependencyObject.CheckAccess())
                {
                    action();
                }
                else
                {
                    _dependencyObject.Dispatcher.BeginInvoke(action);
                }
            }

        }
    }
}
