// Stand-in for Microsoft.WindowsAPICodePack.Shell (WindowsAPICodePack-Shell): KnownFolders.Computer and
// ShellContainer, only as the dialogs' initial place. "Computer" has no file-system path, so the
// CommonOpenFileDialog stand-in opens the folder picker at "My Computer" and the file picker at its default.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellContainer
    {
        internal ShellContainer(string parsingName)
        {
            ParsingName = parsingName;
        }

        /// <summary>文件系统路径；没有路径的虚拟文件夹为 null</summary>
        public string ParsingName { get; }
    }

    public static class KnownFolders
    {
        public static ShellContainer Computer { get; } = new ShellContainer(null);
    }
}
