/*
 * Drives the profile-management dialog: it lists the load-settings profiles held by the owning
 * MainWindowViewModel and lets the user create, edit, rename or delete them. Every command works
 * through that owner, so MainWindowViewModel must be assigned before Profiles is read or any
 * command runs. Edits go either through the log wizard dialog or through a property-grid window,
 * chosen by ShowAdvancedSettings. After each change the view is told that Profiles changed, since
 * the list itself lives on the owner.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.IO;
using LogUILibrary.ViewModels;
using HttpLogBrowser.Models;
using LogUILibrary.Services;
using EvtBaseLibrary;

namespace HttpLogBrowser.ViewModels
{
    [POCOViewModel]
    public class ProfilesViewModel : ViewModelBase
    {
        public static ProfilesViewModel Create()
        {
            return ViewModelSource.Create<ProfilesViewModel>(() => new ProfilesViewModel());
        }

        protected ProfilesViewModel()
        {

        }

        public MainWindowViewModel MainWindowViewModel {get;set;}
        public IEnumerable<LoadIISLogsSettings> Profiles
        {
            get
            {
                return MainWindowViewModel.Profiles;
            }
        }

        /// <summary>
        /// Virtual so the POCO subclass raises change notifications for it; EditProfile reads it to
        /// pick the editor.
        /// </summary>
        public virtual bool ShowAdvancedSettings { get; set; }

        public void EditProfile(LoadIISLogsSettings profile)
        {
            if (ShowAdvancedSettings)
            {
                EditProfilePropertyGrid(profile); 
            }
            else
            {
                EditProfileNormal(profile);
            }
        }

        public void EditProfileNormal(LoadIISLogsSettings profile)
        {
            var dlgService = this.GetService<IDialogService>("HttpLogWizardView");
            var wizardViewModel = HttpLogWizardViewModel.Create();
            ((ISupportParentViewModel)wizardViewModel).ParentViewModel = this.MainWindowViewModel;
            // The wizard is filled from the existing profile, with true as the second argument
            // here and false in NewProfile; only an OK result writes the wizard's values back into
            // that same profile object.
            wizardViewModel.Load(profile,true);
            if (dlgService.ShowDialog(MessageButton.OK, "Log profile settings", wizardViewModel) != MessageResult.OK)
                return;
            wizardViewModel.Save(profile);
        }

        private void EditProfilePropertyGrid(LoadIISLogsSettings profile)
        {
            var showWindow = this.GetService<IShowWindowService>("PropertyGrid");
            // The grid edits profileClone, a separate new object; ViewModelToModel runs with true
            // before the dialog and with false only after it returns true, so a cancelled dialog
            // skips the second copy.
            var profileClone = new LoadIISLogsSettings();
            ClassHelper.ViewModelToModel(true, profile, profileClone);
            if (!showWindow.ShowDialog(profileClone, $"Profile: {profile.Name}"))
                return;
            ClassHelper.ViewModelToModel(false, profile, profileClone);
        }

        public void NewProfile()
        {
            var dlgService = this.GetService<IDialogService>("HttpLogWizardView");
            var wizardViewModel = HttpLogWizardViewModel.Create();
            ((ISupportParentViewModel)wizardViewModel).ParentViewModel = this.MainWindowViewModel;
            // A new profile starts from the owner's default settings and current log folder, and
            // IsSaveForced is set only on this path.
            wizardViewModel.IsSaveForced = true;
            wizardViewModel.Load(MainWindowViewModel.DefaultHttpLogSettings,false);
            wizardViewModel.LogFolder = MainWindowViewModel.LogFolder;

            if (dlgService.ShowDialog(MessageButton.OK, "New log profile", wizardViewModel) != MessageResult.OK)
                return;
            // On OK the chosen folder is stored back on the owner, so the next new profile starts
            // from it, and the settings built by the wizard are saved and added to the owner's
            // list.
            MainWindowViewModel.LogFolder = wizardViewModel.LogFolder;
            var profile = wizardViewModel.GetSettings();
            wizardViewModel.Save(profile);
            MainWindowViewModel.UpdateProfileInList(profile);
            RaisePropertyChanged(() => Profiles);
        }

        public void EditSelectedProfile()
        {
            // Passes SelectedProfile unchecked; the matching Can method keeps the command disabled
            // while nothing is selected.
            EditProfile(SelectedProfile);
        }
        public bool CanEditSelectedProfile()
        {
            return SelectedProfile != null;
        }

        public void DeleteSelectedProfile()
        {
            // Removes the profile with no confirmation step; Profiles is re-raised because the
            // list is held by the owner.
            MainWindowViewModel.RemoveProfileFromList(SelectedProfile);
            RaisePropertyChanged(() => Profiles);
        }
        public bool CanDeleteSelectedProfile()
        {
            return SelectedProfile != null;
        }

        public void RenameSelectedProfile()
        {
            var dlgService = this.GetService<IDialogService>("EditValueService");
            var editor = EditValueViewModel.Create();
            editor.Value = SelectedProfile.Name;
            editor.ValueName = "Profile name";
            ((ISupportParentViewModel)editor).ParentViewModel = this;
            if (dlgService.ShowDialog(MessageButton.OKCancel, "Change profile name", editor) != MessageResult.OK)
                return;
            // The name changes in place on the shared profile object, so both this view and the
            // owner are notified afterwards.
            SelectedProfile.Name = editor.Value;
            RaisePropertyChanged(() => Profiles);
            MainWindowViewModel.RaiseProfilesChanged();
        }
        public bool CanRenameSelectedProfile()
        {
            return SelectedProfile != null;
        }

        public LoadIISLogsSettings SelectedProfile { get; set; }
        public int SelectedProfileIndex { get; set; }
    }
}
