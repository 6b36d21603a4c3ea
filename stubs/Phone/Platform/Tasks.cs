// Stand-in for the phone's choosers (Microsoft.Phone.Tasks): the host answers them.
using System.IO;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : System.EventArgs
    {
        public TaskResult TaskResult { get; set; }

        public System.Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }

        public string OriginalFileName { get; set; }
    }
}
