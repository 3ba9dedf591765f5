using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using LogUILibrary.Services;

namespace HttpLogBrowser.Tests
{
    /// <summary>
    /// Answers a dialog in the place of a user: Answer edits the dialog's view model and says OK
    /// or not.
    /// </summary>
    class DialogDouble : IDialogService, IShowWindowService
    {
        public Func<object, bool> Answer = viewModel => true;
        public readonly List<string> Titles = new List<string>();

        public MessageResult ShowDialog(MessageButton dialogButtons, string title, object viewModel)
        {
            return ShowDialog(viewModel, title) ? MessageResult.OK : MessageResult.Cancel;
        }

        public bool ShowDialog(object viewModel, string title = null)
        {
            Titles.Add(title);
            return Answer(viewModel);
        }

        public bool ShowDialog(string windowType, object viewModel) { throw new NotSupportedException(); }
        public void ShowWindow(string windowType, object viewModel) { throw new NotSupportedException(); }
        public void ShowWindow(object viewModel) { throw new NotSupportedException(); }
    }

    class MessageBoxDouble : IMessageBoxService
    {
        public readonly List<string> Messages = new List<string>();

        public MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon)
        {
            Messages.Add(messageBoxText);
            return MessageResult.OK;
        }
    }

    class FileDialogDouble : IFolderBrowserDialogService, IOpenFileDialogService
    {
        class FileInfo : IFileInfo
        {
            public string FullName;
            public string DirectoryName { get { return System.IO.Path.GetDirectoryName(FullName); } }
            public string GetFullName() { return FullName; }
        }

        public string[] Answer;
        public string StartPath { get; set; }
        public string ResultPath { get { return Answer[0]; } }
        public string Filter { get; set; }
        public string ShownDirectory;
        public IEnumerable<IFileInfo> Files { get { foreach (var f in Answer) yield return new FileInfo { FullName = f }; } }
        public bool ShowDialog() { return Answer != null; }
        public bool ShowDialog(string directoryName) { ShownDirectory = directoryName; return Answer != null; }
    }
}
