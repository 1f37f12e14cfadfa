// Stand-in for Microsoft.WindowsAPICodePack.Shell (WindowsAPICodePack-Shell): KnownFolders.Computer and
// ShellContainer, only as the dialogs' initial place. "Computer" has no file-system path, so the
// CommonOpenFileDialog stand-in opens the folder picker at "My Computer" and the file picker at its default.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellContainer
    {
    }

    public static class KnownFolders
    {
        public static ShellContainer Computer { get; } = new ShellContainer();
    }
}
