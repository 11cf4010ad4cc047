using SeldaVio.MEX.Utils.Win32;

namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// Which children of a folder a populating pass lists.
    /// </summary>
    internal class ExplorerFilter
    {
        public ShellItemFilter ItemFilter = ShellItemFilter.Folders | ShellItemFilter.NonFolders | ShellItemFilter.Hidden;
    }
}
