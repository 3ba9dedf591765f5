/*
 * Provides a folder-picker service for a WPF view that can be attached to a UserControl or Window
 * and called through IFolderBrowserDialogService. The bindable dependency properties hold the
 * dialog options, and ShowDialog copies them onto a reused Windows Forms FolderBrowserDialog just
 * before opening it. The chosen path is kept in resultPath and exposed as ResultPath. If anything
 * in that path throws, a WPF FolderBrowserDialog view from LogUILibrary.Views is shown instead,
 * owned by the host window when one can be found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;

namespace LogUILibrary.Services {
	[
	System.ComponentModel.Browsable(true),
	System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always),
	TargetType(typeof(UserControl)),
	TargetType(typeof(Window))
	]
	public class FolderBrowseService : ServiceBase, IFolderBrowserDialogService {
		/// <summary>
		/// One dialog instance is kept for the service's lifetime, so its HelpRequest subscribers
		/// and settings carry over from one ShowDialog call to the next.
		/// </summary>
		System.Windows.Forms.FolderBrowserDialog Dialog;
		/// <summary>
		/// Holds the last path read back from a dialog. It is empty until the first ShowDialog, and
		/// the system dialog overwrites it even when the user cancels.
		/// </summary>
		string resultPath = string.Empty;

		public FolderBrowseService() {
			Dialog = new System.Windows.Forms.FolderBrowserDialog();
			// Help requests run HelpRequestCommand with the event args as its parameter, but only
			// when the command is set and CanExecute agrees. The HelpRequest accessors subscribe
			// directly on Dialog, so this handler is attached to the system dialog itself.
			this.HelpRequest += (d, e) => {
				if( HelpRequestCommand != null && HelpRequestCommand.CanExecute(e) ){
					HelpRequestCommand.Execute(e);
				}
			};
		}
		/// <summary>
		/// The options are dependency properties so they can be bound in XAML. They are only read
		/// when ShowDialog copies them onto the dialog.
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty =
			DependencyProperty.Register("Description", typeof(string), typeof(FolderBrowseService), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty RootFolderProperty =
			DependencyProperty.Register("RootFolder", typeof(System.Environment.SpecialFolder), typeof(FolderBrowseService), new PropertyMetadata(System.Environment.SpecialFolder.Desktop));
		public static readonly DependencyProperty ShowNewFolderButtonProperty =
			DependencyProperty.Register("ShowNewFolderButton", typeof(bool), typeof(FolderBrowseService), new PropertyMetadata(true));
		public static readonly DependencyProperty StartPathProperty =
			DependencyProperty.Register("StartPath", typeof(string), typeof(FolderBrowseService), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty RestorePreviouslySelectedDirectoryProperty =
			DependencyProperty.Register("RestorePreviouslySelectedDirectory", typeof(bool), typeof(FolderBrowseService), new PropertyMetadata(true));
		public static readonly DependencyProperty HelpRequestCommandProperty =
			DependencyProperty.Register("HelpRequestCommand", typeof(ICommand), typeof(FolderBrowseService), new PropertyMetadata(null));

		public string Description {
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}
		public System.Environment.SpecialFolder RootFolder {
			get { return (System.Environment.SpecialFolder)GetValue(RootFolderProperty); }
			set { SetValue(RootFolderProperty, value); }
		}
		public bool ShowNewFolderButton {
			get { return (bool)GetValue(ShowNewFolderButtonProperty); }
			set { SetValue(ShowNewFolderButtonProperty, value); }
		}
		public string StartPath {
			get { return (string)GetValue(StartPathProperty); }
			set { SetValue(StartPathProperty, value); }
		}
		public bool RestorePreviouslySelectedDirectory {
			get { return (bool)GetValue(RestorePreviouslySelectedDirectoryProperty); }
			set { SetValue(RestorePreviouslySelectedDirectoryProperty, value); }
		}
		public ICommand HelpRequestCommand {
			get { return (ICommand)GetValue(HelpRequestCommandProperty); }
			set { SetValue(HelpRequestCommandProperty, value); }
		}
		public event EventHandler HelpRequest {
			add { Dialog.HelpRequest += value; }
			remove { Dialog.HelpRequest -= value; }
		}

		string IFolderBrowserDialogService.ResultPath {
			get { return resultPath; }
		}
		bool IFolderBrowserDialogService.ShowDialog() {
			try {
				Dialog.Description = Description;
				Dialog.RootFolder = RootFolder;
				Dialog.ShowNewFolderButton = ShowNewFolderButton;
				// Picks the start folder. For example, with restore on, the first call starts at
				// StartPath; once the user has picked a folder, later calls start there instead.
				if( RestorePreviouslySelectedDirectory && !string.IsNullOrEmpty( resultPath ) )
					Dialog.SelectedPath = resultPath;
				else
					Dialog.SelectedPath = StartPath;
				var result = Dialog.ShowDialog();
				// The path is stored before the result is checked, so a Cancel also updates the
				// remembered path.
				resultPath = Dialog.SelectedPath;
				if( result == System.Windows.Forms.DialogResult.OK )
					return true;
				if( result == System.Windows.Forms.DialogResult.Cancel )
					return false;
			} catch( Exception ) {
				//This code is specially written for Xbap applications, because System.Windows.Forms.FolderBrowserDialog is 
				//not available in Partial Trust environments. 
				var customFolderBrowserDialog = new LogUILibrary.Views.FolderBrowserDialog();
				// The owner is optional: the fallback dialog is shown unowned when no parent
				// window is found.
				Window owner = this.GetParent();
				if( owner != null )
					customFolderBrowserDialog.Owner = owner;
				// A false or null dialog result takes the false branch, and resultPath keeps its
				// earlier value.
				if( customFolderBrowserDialog.ShowDialog().Value ) {
					resultPath = customFolderBrowserDialog.SelectedFolder;
					return true;
				}
				return false;
			}
			// This is reached only when the system dialog returns something other than OK or
			// Cancel. It lies outside the try, so the fallback does not catch it.
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Returns AssociatedObject itself when it is a Window, otherwise its logical Parent if
		/// that is a Window, and null in every other case.
		/// </summary>
		Window GetParent() {
			FrameworkElement element = AssociatedObject;
			Window result = element as Window;
			if( result == null )
				result = element.Parent as Window;
			return result;
		}
	}
}
