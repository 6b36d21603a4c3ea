/*
 * Puts together the global file system, its action manager and its visuals manager. Each one is
 * created on first access and kept after that, so every caller shares the same instances.
 */
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.Common;
using Microsoft.Phone.Controls;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.Google.Picasa.Models;
using System.Windows;

namespace Obvovia.Phone.FileExplorer
{
    public class GlobalFileSystemManager : FileSystemManager
    {
        #region Members
        private Obvovia.Phone.FileSystem.IFileSystemAsync _fileSystem;
        private IActionManager _actionManager;
        private IVisualsManager _visualsManager;
        #endregion

        public GlobalFileSystemManager(IAppService appService) : base(appService)
        { }

        #region Properties
        public override Obvovia.Phone.FileSystem.IFileSystemAsync FileSystem
        {
            get
            {
                // Created once from the app service. Later reads return the same GlobalFileSystem.
                if (this._fileSystem == null) this._fileSystem = new Obvovia.Phone.FileSystem.GlobalFileSystem(this.AppService); return this._fileSystem;
            }
        }

        public override IActionManager ActionManager
        {
            get
            {
                // Reading this property can also create the file system and the visuals manager,
                // since the action manager is built from them together with the base currency and
                // selection managers.
                if (this._actionManager == null) this._actionManager = new Obvovia.Phone.FileSystem.GlobalActionManager(this.AppService, this.CurrencyManager, this.FileSystem, this.VisualsManager, this.SelectionManager); return this._actionManager;
            }
        }
        #endregion
        
        public override IVisualsManager VisualsManager
        {
            get
            {
                // The cast matches the GlobalFileSystem this class's FileSystem getter creates. A
                // subclass that overrides FileSystem with another type would pass null here.
                if (this._visualsManager == null) this._visualsManager = new GlobalVisualsManager(this.FileSystem as GlobalFileSystem); return this._visualsManager;
            }
        }
    }
}
