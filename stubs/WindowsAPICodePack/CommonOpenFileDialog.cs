// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (WindowsAPICodePack-Shell): CommonOpenFileDialog,
// CommonFileDialogFilter and CommonFileDialogResult, with only the members VideoShow calls.
// The folder picker hands on to WinForms FolderBrowserDialog, the file picker to Microsoft.Win32.OpenFileDialog.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            // 调用方给的是 "*.jpg;*.png" 形式
            FilterString = displayName + " (" + extensionList + ")|" + extensionList;
        }

        internal string FilterString { get; }
    }

    public class CommonOpenFileDialog
    {
        private List<string> fileNames = new List<string>();

        public ShellContainer InitialDirectoryShellContainer { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public string FileName => fileNames.FirstOrDefault();

        public IEnumerable<string> FileNames => fileNames;

        /// <summary>
        /// InitialDirectoryShellContainer is ignored. The folder picker starts at My Computer and
        /// returns a single folder whatever Multiselect says, whereas the Code Pack dialog opens at
        /// that container and can return several folders.
        /// </summary>
        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            fileNames.Clear();
            if (IsFolderPicker)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                    var owner = new OwnerHandle(ownerWindow == null ? IntPtr.Zero : new WindowInteropHelper(ownerWindow).Handle);
                    if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }
                    fileNames.Add(dialog.SelectedPath);
                }
            }
            else
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Multiselect = Multiselect,
                    ReadOnlyChecked = EnsureReadOnly,
                    Filter = string.Join("|", Filters.Select(p => p.FilterString))
                };
                if (dialog.ShowDialog(ownerWindow) != true)
                {
                    return CommonFileDialogResult.Cancel;
                }
                fileNames.AddRange(dialog.FileNames);
            }
            return CommonFileDialogResult.Ok;
        }

        private class OwnerHandle : System.Windows.Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
