/*
 * Opens WPF windows for view models, either by a type name looked up in the caller's assembly or
 * by the configured WindowType. Each window gets the view model as DataContext and is owned by the
 * host window when AssociatedObject is, or sits directly in, a Window. Dialogs report true only
 * for a DialogResult of true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI;
using System.Reflection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;

namespace LogUILibrary.Services {
	public class ShowWindowService : ViewServiceBase, IShowWindowService, IDialogService {
		private Window GetWindow(Assembly assembly, string windowType, object viewModel) {
			// Assembly.CreateInstance resolves windowType as a full type name inside the given
			// assembly and runs its parameterless constructor.
			Window window = (Window)assembly.CreateInstance(windowType);
			PrepareWindow(viewModel, window);
			return window;
		}

		/// <summary>
		/// This owner lookup matches FolderBrowseService.GetParent. A window with no owner found is
		/// still shown, just without an owner.
		/// </summary>
		private void PrepareWindow(object viewModel, Window window) {
			FrameworkElement element = AssociatedObject;
			Window parent = element as Window;
			if(parent == null)
				parent = element.Parent as Window;
			if(parent != null)
				window.Owner = parent;
			window.DataContext = viewModel;
		}
		public bool ShowDialog(string windowType, object viewModel) {
			// GetCallingAssembly is evaluated here, so the type name is looked up in the assembly
			// of the code that called ShowDialog, not in this library.
			var window = GetWindow(Assembly.GetCallingAssembly(), windowType, viewModel);
			var result = window.ShowDialog();
			// A null DialogResult, such as a window closed without setting one, counts as false.
			return result.HasValue ? result.Value : false;
		}
		public void ShowWindow(string windowType, object viewModel) {
			var window = GetWindow(Assembly.GetCallingAssembly(), windowType, viewModel);
			window.Show();
		}
		private Window GetWindow(Type windowType, object viewModel, string title = null) {
			// WindowType needs a public parameterless constructor and must derive from Window, or
			// the cast fails.
			var window = (Window)Activator.CreateInstance(windowType);
			PrepareWindow(viewModel, window);
			// A null title keeps whatever Title the window defines itself.
			if( title != null )
				window.Title = title;
			return window;
		}
		public bool ShowDialog(object viewModel, string title) {
			var window = GetWindow(WindowType, viewModel, title);
			var dialogResult = window.ShowDialog();
			return dialogResult.HasValue ? dialogResult.Value : false;
		}
		public void ShowWindow(object viewModel) {
			var win = GetWindow(WindowType, viewModel);
			win.Show();
		}
		/// <summary>
		/// Shows WindowType as a dialog: OK when it closes with DialogResult true, else Cancel.
		/// </summary>
		MessageResult IDialogService.ShowDialog(MessageButton dialogButtons, string title, object viewModel) {
			return ShowDialog(viewModel, title) ? MessageResult.OK : MessageResult.Cancel;
		}
		public Type WindowType { get; set; }
	}
}
