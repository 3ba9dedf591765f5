/*
 * Edits the settings for loading IIS logs in a wizard, copying values to and from a
 * LoadIISLogsSettings through ClassHelper.ViewModelToModel. The log file list is filled one of two
 * ways: an asynchronous scan of LogFolder for *.log files when WholeFolder is set, or a
 * hand-picked collection edited by the file commands. Load must run first; it suppresses rescans
 * while values are copied in, then refreshes the list once. SaveInProfile, IsSaveForced and Name
 * feed ActualSaveInProfile and CanBeFinished through POCO change callbacks. The exclusion and
 * extraction lists get ListBoxViewModel wrappers that are created on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using EvtBaseLibrary;
using EventEngines;
using LogUILibrary.ViewModels;
using LogUILibrary.Views;
using LogUILibrary.Helpers;
using System.Windows.Controls;

namespace HttpLogBrowser.ViewModels
{
    [POCOViewModel]
    public class HttpLogWizardViewModel : LoadIISLogsSettings
    {
        #region  Fields

        public const string STR_HttpLogFileFilter = "IIS log files (*.log)|*.log|All files (*.*)|*.*";

        #endregion  

        #region Constructors

        protected HttpLogWizardViewModel()
        {
            // Any change to the hand-picked list recomputes AreLogFilesSelected; the handler reads
            // LogFiles, which is this same collection whenever WholeFolder is off.
            _SelectedLogFiles.CollectionChanged += OnSelectedLogFilesChanged;
        }

        public static HttpLogWizardViewModel Create()
        {
          // The constructor is protected, so instances come from ViewModelSource, whose generated
          // subclass raises change notifications for virtual properties and calls the matching
          // On...Changed methods.
          return ViewModelSource.Create(() => new HttpLogWizardViewModel());
        }

        #endregion  // Constructors

        #region Methods

        public void Save(LoadIISLogsSettings model)
        {
            // The false flag copies from this view model into model, the opposite direction of the
            // call in Load.
            EvtBaseLibrary.ClassHelper.ViewModelToModel(false, model, this);
        }

        public LoadIISLogsSettings GetSettings()
        {
            // A fresh instance is filled so the caller gets a snapshot that later edits in the
            // wizard do not touch.
            LoadIISLogsSettings settings = new LoadIISLogsSettings();

            Save(settings);

            return settings;
        }

        #endregion // Methods

        #region Properties

        public bool IsDefaultProfile { get; set; }
        /// <summary>
        /// Gives page index 1 when IsDefaultProfile is set, otherwise 0.
        /// </summary>
        public int FirstPage { get { return IsDefaultProfile ? 1 : 0; } }
        public virtual bool IsSaveInProfileAutomatic { get; set; }

        #region Profile Properties

        /// <summary>
        /// Set only while Load copies values in, so that property callbacks reaching
        /// UpdateLogFileList return at once instead of scanning for each copied property.
        /// </summary>
        private bool _IsLoading;

        public void Load(LoadIISLogsSettings settings, bool keepName = false)
        {
            _IsLoading = true;
            // Load values from the settings instance ...
            if (settings == null)
            {
                // ... by setting the default values
                InitDefaultLists();
            }
            else
            {
                // ... by copying the values from the passed-in instance to this one
                EvtBaseLibrary.ClassHelper.ViewModelToModel(true, settings, this);
            }
            _IsLoading = false;

            // Refresh the list of available log files
            if (WholeFolder)
            {
                // forceClear is false, so the loaded list stays visible until the scan replaces
                // it.
                UpdateLogFileList(false);
            }
            else
            {
                AreLogFilesSelected = LogFiles.Count > 0;
            }

            // Without keepName the loaded values act as a reset, and the empty Name prevents
            // CanBeFinished from passing while a save is required.
            if (!keepName)
            {
                // This is basically reset, we don't want to save profile again
                Name = String.Empty;
            }
            else
            {
                SaveInProfile = true;
                IsSaveInProfileAutomatic = true;
            }
        }

        public virtual bool AreLogFilesSelected { get; protected set; }
        public virtual bool SaveInProfile { get; set; }
        public virtual bool ActualSaveInProfile { get; protected set; }
        public void OnSaveInProfileChanged()
        {
            // For example, IsSaveForced true and SaveInProfile false still gives true, so the
            // wizard then needs a non-blank Name before it can finish.
            ActualSaveInProfile = IsSaveForced || SaveInProfile;
        }
        public void OnActualSaveInProfileChanged()
        {
            // CanBeFinished is computed and has no setter, so every input to it must raise its
            // notification by hand.
            this.RaisePropertyChanged(x => x.CanBeFinished);
        }

        public virtual bool IsSaveForced { get; set; }
        public void OnIsSaveForcedChanged()
        {
            ActualSaveInProfile = IsSaveForced || SaveInProfile;
        }

        public bool CanBeFinished
        {
            get
			{
                // With no save pending any name is accepted; otherwise a null, empty or whitespace
                // Name blocks finishing.
                if (!ActualSaveInProfile)
                {
                    return true;
                }
				return !String.IsNullOrWhiteSpace(Name);
			}
        }

        public void OnNameChanged()
        {
            this.RaisePropertyChanged(x => x.CanBeFinished);
        }

        public virtual string SelectedLogFile { get; set; }
        // Not POCO, otherwise becomes read-only and CollectionsChanged is not raised
        public IList SelectedLogFiles { get; set; }

        /// <summary>
        /// This is async void, so callers do not wait for it, and exceptions are handled here by
        /// showing a message.
        /// </summary>
        private async void UpdateLogFileList(bool forceClear = true)
        {
            if (_IsLoading)
            {
                return;
            }

            if (forceClear)
            {
                LogFiles = new ObservableCollection<string>();
            }
            // The folder is captured before the await so the check after the scan can tell whether
            // LogFolder changed during it.
            string logFolder = LogFolder;
            IEnumerable<string> enumeratedFiles = null;
            try
            {
                if (!String.IsNullOrWhiteSpace(LogFolder))
                {
                    // The Directory.Exists check runs off the UI thread; EnumerateFiles is lazy,
                    // so most file iteration happens in the foreach below.
                    await Task.Factory.StartNew(() =>
                    {
                        if (Directory.Exists(LogFolder))
                        {
                            enumeratedFiles = Directory.EnumerateFiles(LogFolder, "*.log");
                        }
                    });
                    // A scan of an older folder, or one ended by picking files by hand, is
                    // dropped.
                    if (logFolder != LogFolder || !WholeFolder)
                        return;
                }
                // A blank folder skips the scan and leaves an empty list, so AreLogFilesSelected
                // becomes false.
                LogFiles = new ObservableCollection<string>();
                if (enumeratedFiles != null)
                {
                    foreach (string file in enumeratedFiles)
                    {
                        LogFiles.Add(file);
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors from the directory scan or the enumeration are shown in a box, and the
                // selection flag is still recomputed after.
                DisplayErrorMessage(exc.Message);
            }
            AreLogFilesSelected = LogFiles.Count > 0;
        }

        private void DisplayErrorMessage(string message)
        {
            // Uses the IMessageBoxService registered for this view model.
            this.GetService<IMessageBoxService>().ShowMessage(message, "Error", MessageButton.OK, MessageIcon.Error);
        }

        public void OnSelectedLogFilesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            AreLogFilesSelected = LogFiles.Count > 0;
        }

        protected void OnLogFolderChanged()
        {
            // In hand-picked mode a folder change, such as the one AddLogFile makes, keeps the
            // list as it is.
            if (WholeFolder)
            {
                UpdateLogFileList();
            }
        }
        protected void OnWholeFolderChanged()
        {
            if (!WholeFolder)
            {
                // LogFiles and the hand-picked collection become the same instance, so the file
                // commands edit it and it persists across mode switches.
                LogFiles = _SelectedLogFiles;
                AreLogFilesSelected = LogFiles.Count > 0;
            }
            else
            {
                UpdateLogFileList();
            }
        }

        #endregion // Profile Properties

        #region ListBoxViewModel methods

        /// <summary>
        /// The wrapper is built once and cached in the field passed by ref; later calls return the
        /// same instance.
        /// </summary>
        private LogUILibrary.ViewModels.ListBoxViewModel GetListViewModel(ref LogUILibrary.ViewModels.ListBoxViewModel listViewModel,
            ObservableCollection<String> itemList, string[] defaultItemList, String itemDescription, String itemName)
        {

            if (listViewModel == null)
            {
                listViewModel = LogUILibrary.ViewModels.ListBoxViewModel.Create(this, itemList, defaultItemList, itemDescription, itemName);
            }
            return listViewModel;
        }

        #endregion  // ListBoxViewModel methods

        #region Commands
        public void BrowseFolder()
        {
            IFolderBrowserDialogService dialogService = this.GetService<IFolderBrowserDialogService>();

            // The start path is preset only when the current folder passes TestFolder; otherwise
            // the dialog picks its own.
            if (PathHelper.TestFolder(LogFolder))
            {
                dialogService.StartPath = LogFolder;
            }
            if (!dialogService.ShowDialog())
                return;

            // Assigning LogFolder triggers a rescan through OnLogFolderChanged when WholeFolder is
            // set.
            LogFolder = dialogService.ResultPath;
        }

        public void AddLogFile()
        {
            var service = this.GetService<IOpenFileDialogService>();
            service.Filter = STR_HttpLogFileFilter;
            if (service.ShowDialog(PathHelper.TestFolder(LogFolder) ? LogFolder : null))
            {
                bool first = true;
                foreach (IFileInfo file in service.Files)
                {
                    // LogFolder follows the first chosen file's directory only, so files from
                    // other folders in the same pick do not move it again.
                    LogFiles.Add(file.GetFullName());
                    // Set the log folder to the folder of the added log file
                    if (first)
                    {
                        LogFolder = file.DirectoryName;
                    }
                    first = false;
                }
            }
        }

        public void RemoveLogFile()
        {
            // Deletes the items selected in the list box from LogFiles.
            LogUILibrary.ViewModels.ListBoxViewModel.RemoveItemsFromCollection(LogFiles, SelectedLogFiles);
        }
        public bool CanRemoveLogFile()
        {
            // SelectedLogFiles is assigned by binding and may still be null before the view sets
            // it.
            return SelectedLogFiles != null && SelectedLogFiles.Count > 0;
        }

        public void ClearLogFileList()
        {
            LogFiles.Clear();
        }
        public bool CanClearLogFileList()
        {
            return LogFiles != null && LogFiles.Count > 0;
        }

        #endregion // Commands

        #region XAML-linked Properties

        public LogUILibrary.ViewModels.ListBoxViewModel ExcludedExtensionsViewModel
        {
            get
            {
                return GetListViewModel(ref _ExcludedExtensionsViewModel,
                    ExcludedExtensions,
                    LoadIISLogsSettings._DefaultExcludedExtensions,
                    "excluded extension",
                    "Extension");
            }
        }
        private LogUILibrary.ViewModels.ListBoxViewModel _ExcludedExtensionsViewModel;

        public LogUILibrary.ViewModels.ListBoxViewModel ExcludedPathsViewModel
        {
            get
            {
                return GetListViewModel(ref _ExcludedPathsViewModel,
                    ExcludedPaths, null,
                    "excluded path",
                    "Path");
            }
        }
        private LogUILibrary.ViewModels.ListBoxViewModel _ExcludedPathsViewModel;

        public LogUILibrary.ViewModels.ListBoxViewModel ParametersToExtractViewModel
        {
            get
            {
                return GetListViewModel(ref _ParametersToExtractViewModel,
                    QueryParametersToExtract, null,
                    "query parameter",
                    "Parameter");
            }
        }
        private LogUILibrary.ViewModels.ListBoxViewModel _ParametersToExtractViewModel;

        public LogUILibrary.ViewModels.ListBoxViewModel CookiesToExtractViewModel
        {
            get
            {
                return GetListViewModel(ref _CookiesToExtractViewModel,
                    CookiesToExtract, null,
                    "cookie",
                    "Cookie");
            }
        }
        private LogUILibrary.ViewModels.ListBoxViewModel _CookiesToExtractViewModel;

        /// <summary>
        /// Initialized inline so it already exists when the constructor subscribes to its changes.
        /// </summary>
        private ObservableCollection<string> _SelectedLogFiles = new ObservableCollection<String>();

        #endregion // XAML-linked Properties

        #endregion // Properties

    }
}
