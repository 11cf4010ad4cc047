/*
 * Declares the native entry points and constants the explorer uses to resolve special folders, get
 * the desktop root, read file icons and types, turn shell names into strings, and attach image
 * lists to a list view. It also provides HRESULT helpers that check results returned by the
 * PreserveSig interfaces.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SeldaVio.MEX.Utils.Win32
{
    /// <summary>
    /// The shell32, shlwapi and user32 entry points that the explorer uses.
    /// </summary>
    internal static class WindowsAPI
    {
        #region Constants

        public const uint LVM_SETIMAGELIST = 0x1000 + 3; // LVM_FIRST + 3
        /// <summary>
        /// Image-list slots for LVM_SETIMAGELIST: 0 is the large-icon list and 1 is the small-icon
        /// list.
        /// </summary>
        public const int LVSIL_NORMAL = 0;
        public const int LVSIL_SMALL = 1;

        #endregion

        #region shell32

        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, uint nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        /// <summary>
        /// pszPath is a pointer, so it can carry either a string buffer or an ID list, depending on
        /// what uFlags says.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(IntPtr pszPath, uint dwFileAttributes, out SHFILEINFO psfi,
                                                  uint cbFileInfo, ShellFileInfoFlags uFlags);

        /// <summary>
        /// The buffer must already hold at least MAX_PATH characters; the call returns false for
        /// items that are not file-system paths.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        #endregion

        #region shlwapi

        /// <summary>
        /// ppsz receives memory allocated by the shell, which the caller must free with
        /// CoTaskMemFree.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern int StrRetToStr(ref STRRET pstr, IntPtr pidl, out IntPtr ppsz);

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern int PathIsSystemFolder(string pszPath, uint dwAttrb);

        #endregion

        #region user32

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, uint msg, uint wParam, HandleRef lParam);

        #endregion

        #region HRESULT helpers

        /// <summary>
        /// Failure codes have the top (severity) bit set, so they are negative as int; for example
        /// 0x80004005 fails, while S_FALSE (1) counts as success.
        /// </summary>
        public static bool FAILED(int hr)
        {
            return hr < 0;
        }

        public static short HRESULT_CODE(int hr)
        {
            // Keeps the low 16 bits; for example 0x80070002 gives 2. Codes above 0x7FFF come out
            // negative because of the cast to short.
            return (short)(hr & 0xFFFF);
        }

        #endregion
    }
}
