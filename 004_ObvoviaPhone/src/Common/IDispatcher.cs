using System;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// Runs an action on the thread that owns the caller's UI.
    /// </summary>
    public interface IDispatcher
    {
        void BeginInvoke(Action action);
    }
}
