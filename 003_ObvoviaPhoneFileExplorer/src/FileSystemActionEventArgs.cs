/*
 * Hands the dispatcher and the action's context to a file system action's callback when it runs.
 */
using Obvovia.Phone.Common;
using System;

namespace Obvovia.Phone.FileExplorer
{
	public class FileSystemActionEventArgs : EventArgs
	{
		#region Constructor

		internal FileSystemActionEventArgs(IDispatcher dispatcher, FileSystemActionContext context)
		{
			Dispatcher = dispatcher;
			Context = context;
		}

		#endregion Constructor

		public FileSystemActionContext Context { get; private set; }

		public IDispatcher Dispatcher { get; private set; }
	}
}
