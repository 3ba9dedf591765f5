using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Mvvm;
using EvtBaseLibrary;
using HttpLogBrowser.Models;
using HttpLogBrowser.ViewModels;
using LogUILibrary.ViewModels;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class ProfilesAndDialogsTests
    {
        static void Register(object viewModel, string key, object service)
        {
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(key, service);
        }

        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void ProfilesAreCreatedEditedRenamedDeletedAndSaved()
        {
            BaseSettings.DefaultFilePath = Path.Combine(TestFiles.NewFolder(), "Default.xml");
            var viewModel = MainWindowViewModel.Create(AppSettings.GetDefaultInstance());
            var wizard = new DialogDouble();
            var editValue = new DialogDouble { Answer = vm => { ((EditValueViewModel)vm).Value = "renamed"; return true; } };
            var propertyGrid = new DialogDouble { Answer = vm => { ((LoadIISLogsSettings)vm).HostName = "www.site.example"; return true; } };
            Register(viewModel, "HttpLogWizardView", wizard);
            Register(viewModel, "EditValueService", editValue);
            Register(viewModel, "PropertyGrid", propertyGrid);
            var profiles = viewModel.ProfilesViewModel;

            foreach (var name in new[] { "first", "second" })
            {
                wizard.Answer = vm => { ((HttpLogWizardViewModel)vm).Name = name; ((HttpLogWizardViewModel)vm).LogFolder = "/logs"; return true; };
                profiles.NewProfile();
            }
            Assert.Equal(new[] { "first", "second" }, profiles.Profiles.Select(p => p.Name));
            Assert.Equal("/logs", viewModel.LogFolder);

            profiles.SelectedProfile = profiles.Profiles.First();
            wizard.Answer = vm => { Assert.Equal("first", ((HttpLogWizardViewModel)vm).Name); ((HttpLogWizardViewModel)vm).DaysToAnalyze = 9; return true; };
            profiles.EditSelectedProfile();
            wizard.Answer = vm => { ((HttpLogWizardViewModel)vm).DaysToAnalyze = 1; return false; };
            profiles.EditSelectedProfile();
            profiles.ShowAdvancedSettings = true;
            profiles.EditSelectedProfile();
            Assert.Equal(new[] { "Profile: first" }, propertyGrid.Titles);
            profiles.RenameSelectedProfile();
            profiles.SelectedProfile = profiles.Profiles.Last();
            profiles.DeleteSelectedProfile();

            var restarted = MainWindowViewModel.Create((AppSettings)ClassHelper.DeSerialize(BaseSettings.DefaultFilePath, typeof(AppSettings)));
            var profile = restarted.Profiles.Single();
            Assert.Equal("renamed", profile.Name);
            Assert.Equal(9, profile.DaysToAnalyze);
            Assert.Equal("www.site.example", profile.HostName);
            Assert.Equal("/logs", restarted.LogFolder);
        }

        [Fact]
        public void WizardLoadsSavesAndEditsItsLogFiles()
        {
            var folder = TestFiles.NewFolder();
            var a = TestFiles.WriteLog(folder, "a.log");
            var b = TestFiles.WriteLog(folder, "b.log");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            var wizard = HttpLogWizardViewModel.Create();
            var dialogs = new FileDialogDouble();
            Register(wizard, null, dialogs);

            wizard.Load(new LoadIISLogsSettings { Name = "site", DaysToAnalyze = 3, CookiesToExtract = new ObservableCollection<string> { "c" } }, true);
            Assert.Equal("site", wizard.Name);
            Assert.True(wizard.ActualSaveInProfile);
            var saved = wizard.GetSettings();
            Assert.Equal(3, saved.DaysToAnalyze);
            Assert.Equal(new[] { "c" }, saved.CookiesToExtract);
            Assert.NotSame(wizard.CookiesToExtract, saved.CookiesToExtract);

            wizard.LogFolder = folder;
            WaitFor(() => wizard.LogFiles.Count == 2);
            Assert.Equal(new[] { a, b }, wizard.LogFiles.OrderBy(f => f));
            Assert.True(wizard.AreLogFilesSelected);

            wizard.WholeFolder = false;
            Assert.Empty(wizard.LogFiles);
            dialogs.Answer = new[] { a, b };
            wizard.LogFolder = null;
            wizard.AddLogFile();
            Assert.Equal(new[] { a, b }, wizard.LogFiles);
            Assert.Equal(folder, wizard.LogFolder);
            Assert.Equal(HttpLogWizardViewModel.STR_HttpLogFileFilter, dialogs.Filter);
            wizard.SelectedLogFiles = new[] { a };
            wizard.RemoveLogFile();
            Assert.Equal(new[] { b }, wizard.LogFiles);
            wizard.ClearLogFileList();
            Assert.False(wizard.AreLogFilesSelected);

            dialogs.Answer = new[] { "/other" };
            wizard.BrowseFolder();
            Assert.Equal(folder, dialogs.StartPath);
            Assert.Equal("/other", wizard.LogFolder);
        }

        [Fact]
        public void WizardCanBeFinishedWithANameWhenSavedInAProfile()
        {
            var wizard = HttpLogWizardViewModel.Create();
            wizard.Load(null);
            Assert.True(wizard.CanBeFinished);
            wizard.SaveInProfile = true;
            Assert.False(wizard.CanBeFinished);
            wizard.Name = "site";
            Assert.True(wizard.CanBeFinished);
            wizard.SaveInProfile = false;
            wizard.Name = " ";
            wizard.IsSaveForced = true;
            Assert.False(wizard.CanBeFinished);
        }

        [Fact]
        public void ListEditorsAddEditRemoveClearAndReset()
        {
            var wizard = HttpLogWizardViewModel.Create();
            wizard.Load(null);
            var value = "map";
            var editValue = new DialogDouble { Answer = vm => { ((EditValueViewModel)vm).Value = value; return value != null; } };
            Register(wizard, "EditValueService", editValue);
            var extensions = wizard.ExcludedExtensionsViewModel;

            extensions.ClearItems();
            extensions.AddItem();
            value = "txt";
            extensions.AddItem();
            value = null;
            extensions.AddItem();
            Assert.Equal(new[] { "map", "txt" }, wizard.ExcludedExtensions);
            Assert.Equal(new[] { "Add excluded extension", "Add excluded extension", "Add excluded extension" }, editValue.Titles);

            extensions.SelectedItems = new[] { "map" };
            extensions.SelectedItemIndex = 0;
            Assert.True(extensions.CanEditItem());
            value = "xml";
            extensions.EditItem();
            Assert.Equal(new[] { "xml", "txt" }, wizard.ExcludedExtensions);
            extensions.SelectedItems = new[] { "txt" };
            extensions.RemoveItems();
            Assert.Equal(new[] { "xml" }, wizard.ExcludedExtensions);
            extensions.ResetDefaultItemList();
            Assert.Equal(LoadIISLogsSettings._DefaultExcludedExtensions, wizard.ExcludedExtensions);
            wizard.ExcludedPathsViewModel.ResetDefaultItemList();
            Assert.Empty(wizard.ExcludedPaths);
        }

        [Fact]
        public void ShowAboutOpensTheAboutBox()
        {
            var viewModel = MainWindowViewModel.Create(new AppSettings());
            var about = new DialogDouble { Answer = vm => { Assert.IsAssignableFrom<AboutControlViewModel>(vm); Assert.False(string.IsNullOrEmpty(((AboutControlViewModel)vm).VersionNumber)); Assert.Contains("ua-parser", ((AboutControlViewModel)vm).Libraries.Select(l => l.Name)); return true; } };
            Register(viewModel, "AboutView", about);

            viewModel.ShowAbout();

            Assert.Equal(new[] { "About" }, about.Titles);
        }
    }
}
