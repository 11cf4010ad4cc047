using System.Collections;
using System.IO;

namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// Hands out system image list indices, remembering a file's index per extension while
    /// ExplorerItem.EnableExtHashing is on.
    /// </summary>
    internal class SystemIconManager
    {
        private readonly Hashtable mExtIndices = new Hashtable();

        public int GetSystemIconIndex(ExplorerItem pItem)
        {
            if (!ExplorerItem.EnableExtHashing || !pItem.IsFile())
                return pItem.GetSystemIconIndex(true);

            string ext = Path.GetExtension(pItem.GetFullPath()).ToUpperInvariant();
            object index = mExtIndices[ext];
            if (index == null)
                mExtIndices[ext] = index = pItem.GetSystemIconIndex(true);
            return (int)index;
        }
    }
}
