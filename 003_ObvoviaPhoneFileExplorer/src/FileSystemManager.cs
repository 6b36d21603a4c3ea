/*
 * Abstract base that lazily builds and caches the managers that work around one asynchronous file
 * system, which subclasses supply through FileSystem. Each manager is created on first read and
 * reused afterwards. The action manager is wired to the app service, the currency, visuals and
 * selection managers and the file system, so reading ActionManager first creates all of them.
 * Overriding the virtual getters lets a subclass substitute its own implementations.
 */
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Manages all functionnality related to file systems in general
    /// </summary>
    public abstract class FileSystemManager : IFileSystemManager
    {
        private IAppService _appService;
        private IFileSystemCurrency _currencyManager;
        private IActionManager _actionManager;
        private IFileSystemSelectionManager _selectionManager;
        private IVisualsManager _visualsManager;

        public FileSystemManager(IAppService appService)
        {
            _appService = appService;
        }

        public IAppService AppService
        {
            get { return _appService; }
        }

        public abstract IFileSystemAsync FileSystem
        {
            get;
        }

        public virtual IFileSystemCurrency CurrencyManager
        {
            get
            {
                if (_currencyManager == null)
                {
                    // The subclass's file system is handed to the currency manager here; it is
                    // read once and not read again if the subclass later returns another instance.
                    _currencyManager = new FileSystemCurrency(FileSystem);
                }
                return _currencyManager;
            }
        }

        public virtual IActionManager ActionManager
        {
            get
            {
                if (_actionManager == null)
                {
                    // Goes through the public getters, overridden ones included, so any overrides
                    // are what the action manager receives.
                    _actionManager = new FileSystemActionManager(AppService, CurrencyManager, FileSystem, VisualsManager, SelectionManager);
                }
                return _actionManager;
            }
        }

        public virtual IVisualsManager VisualsManager
        {
            get
            {
                if (_visualsManager == null)
                {
                    _visualsManager = new VisualsManager();
                }
                return _visualsManager;
            }
        }

        public IFileSystemSelectionManager SelectionManager
        {
            get
            {
                if (_selectionManager == null)
                {
                    _selectionManager = new FileSystemSelectionManager();
                }
                return _selectionManager;
            }
        }
    }
}
