// Stand-in for the toolkit's transition contract (Microsoft.Phone.Controls.ITransition), with
// the members the app calls.
using System;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// An animation of one element that can be started and stopped, and tells when it is done.
    /// </summary>
    public interface ITransition
    {
        event EventHandler Completed;

        void Begin();

        void Stop();
    }
}
