/*
 * Tracks a current directory over an asynchronous file system, with back and forward history held
 * in two stacks. A public path change first asks the file system whether the directory exists and
 * switches only after that. Back and Forward move between stacked entries without asking.
 * Listeners learn of changes through three events. The current directory starts as the empty
 * string.
 */
using System;
using System.Linq;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.FileSystem {
    public class FileSystemCurrency : IFileSystemCurrency {
        private IFileSystemAsync _fileSystem;
        private string _currentDirectory = "";

        /// <summary>
        /// The current directory is pushed here before each recorded change; HistoryStackSize reads
        /// and sets Maximum on this stack only.
        /// </summary>
        private HardStack<string> _backwardDirectories = new HardStack<string>();
        private HardStack<string> _forwardDirectories = new HardStack<string>();

        public event EventHandler CurrentDirectoryChanging;
        public event EventHandler CurrentDirectoryChanged;
        public event EventHandler HistoryChanged;

        public FileSystemCurrency(IFileSystemAsync fileSystem) {
            _fileSystem = fileSystem;
        }

        public int HistoryStackSize {
            get {
                return _backwardDirectories.Maximum;
            }
            set {
                _backwardDirectories.Maximum = value;
            }
        }

        public IFileSystemAsync FileSystem {
            get {
                return _fileSystem;
            }
        }

        #region IFileSystemCurrency Members

        public virtual string GetCurrentDirectory() {
            return _currentDirectory;
        }

        /// <summary>
        /// A null path throws at once. A missing directory or a file-system error arrives only
        /// through completed, which is optional; a success reaches completed after the switch has
        /// already happened.
        /// </summary>
        public virtual void SetCurrentDirectory(string path, bool keepHistory = true, Action<AsyncResult<string>> completed = null) {
            if (path == null)
                throw new ArgumentNullException("path can not be null.");

            this.FileSystem.ExistsDirectory(path, delegate(AsyncResult<bool> result) {
                AsyncResult<string> response = null;

                if (result.Error == null) {
                    if (result.Result) {
                        response = new AsyncResult<string>(path);
                        SetCurrentDirectory(path, keepHistory);
                    } else
                        response = new AsyncResult<string>(new Exception("Invalid path."));
                } else
                    response = new AsyncResult<string>(result.Error);

                if (completed != null)
                    completed(response);
            });
        }

        /// <summary>
        /// Does nothing when the path equals the current one. A recorded change pushes the old
        /// directory and clears forward history. Example: going from "" to A, then to B, then Back,
        /// then SetCurrentDirectory C leaves back holding "" and A, and forward empty.
        /// </summary>
        private void SetCurrentDirectory(string path, bool keepHistory) {
            if (_currentDirectory != path) {
                if (keepHistory) {
                    _backwardDirectories.Push(_currentDirectory);
                    _forwardDirectories.Clear();
                }

                // Changing fires while the old directory is still current; Changed fires after the
                // new one is set.
                RaiseCurrentDirectoryChanging();
                _currentDirectory = path;
                RaiseCurrentDirectoryChanged();

                if (keepHistory)
                    RaiseHistoryChanged();
            }
        }

        public virtual string[] GetBackwardPaths() {
            return _backwardDirectories.ToArray();
        }

        public virtual string[] GetForwardPaths() {
            return _forwardDirectories.ToArray();
        }

        /// <summary>
        /// A negative count moves forward instead. With B on top of A in back and C current,
        /// Back(5) clamps to 2. First C goes to forward and B becomes current; then B goes to
        /// forward and A becomes current. Forward(1) then returns to B.
        /// </summary>
        public virtual void Back(int count) {
            if (count < 0) {
                Forward(-count);
                return;
            }

            // A zero count or an empty history changes nothing and raises no event.
            if (count > 0 && _backwardDirectories.Count > 0) {
                // Going back further than the history stops at its oldest entry.
                count = Math.Min(count, _backwardDirectories.Count);
                for (int i = 0; i < count; i++) {
                    string directory = _backwardDirectories.Pop();
                    _forwardDirectories.Push(_currentDirectory);

                    _currentDirectory = directory;
                }

                // Changed and HistoryChanged fire once for the whole move, not once per step.
                RaiseCurrentDirectoryChanged();
                RaiseHistoryChanged();
            }
        }

        public virtual void Forward(int count) {
            if (count < 0) {
                Back(-count);
                return;
            }

            if (count > 0 && _forwardDirectories.Count > 0) {
                count = Math.Min(count, _forwardDirectories.Count);
                for (int i = 0; i < count; i++) {
                    string directory = _forwardDirectories.Pop();
                    _backwardDirectories.Push(_currentDirectory);

                    _currentDirectory = directory;
                }

                RaiseCurrentDirectoryChanged();
                RaiseHistoryChanged();
            }
        }

        /// <summary>
        /// Empties both stacks but keeps the current directory.
        /// </summary>
        public void ClearHistory() {
            _backwardDirectories.Clear();
            _forwardDirectories.Clear();

            RaiseHistoryChanged();
        }

        #endregion

        #region Helpers

        protected void RaiseCurrentDirectoryChanging() {
            if (CurrentDirectoryChanging != null)
                CurrentDirectoryChanging(this, new EventArgs());
        }

        protected void RaiseCurrentDirectoryChanged() {
            if (CurrentDirectoryChanged != null)
                CurrentDirectoryChanged(this, new EventArgs());
        }

        protected void RaiseHistoryChanged() {
            if (HistoryChanged != null)
                HistoryChanged(this, new EventArgs());
        }

        #endregion
    }
}
