using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace SeldaVio.MEX.Utils.Win32
{
    /// <summary>
    /// Owns an ITEMIDLIST in task memory: SHITEMIDs, each led by a 2-byte size that counts
    /// itself, ended by a 2-byte zero.
    /// </summary>
    internal class ShellIDList : IDisposable
    {
        private const int MAX_PATH = 260;

        private IntPtr mPidl;
        private readonly IntPtr mHWnd;

        public ShellIDList(IntPtr pidl, IntPtr hWnd)
        {
            mPidl = pidl;
            mHWnd = hWnd;
        }

        ~ShellIDList()
        {
            Dispose();
        }

        #region Properties

        public IntPtr Handle
        {
            get { return mPidl; }
        }

        public IntPtr hWindow
        {
            get { return mHWnd; }
        }

        /// <summary>
        /// The size in bytes of the items, without the ending zero.
        /// </summary>
        public int Length
        {
            get { return itemOffset(GetCount()); }
        }

        #endregion

        #region List Methods

        public int GetCount()
        {
            int count = 0;
            for (int offset = 0; itemSize(offset) != 0; offset += itemSize(offset))
                count++;
            return count;
        }

        /// <summary>
        /// Points inside this list at its last item, itself a one-item list; the list itself when
        /// it is empty.
        /// </summary>
        public IntPtr GetLastChild()
        {
            int count = GetCount();
            return count == 0 ? mPidl : mPidl + itemOffset(count - 1);
        }

        /// <summary>
        /// A new list holding the last item alone, relative to the folder that holds it.
        /// </summary>
        public ShellIDList GetRelativeIDL()
        {
            int count = GetCount();
            if (count == 0)
                return fromBytes(new byte[0], mHWnd);
            int start = itemOffset(count - 1);
            return fromBytes(getBytes(start, itemSize(start)), mHWnd);
        }

        /// <summary>
        /// A new list without the last item.
        /// </summary>
        public ShellIDList StripLastChild()
        {
            int count = GetCount();
            return fromBytes(getBytes(0, count == 0 ? 0 : itemOffset(count - 1)), mHWnd);
        }

        public static ShellIDList Combine(ShellIDList first, ShellIDList second)
        {
            byte[] a = first.getBytes(0, first.Length);
            byte[] b = second.getBytes(0, second.Length);
            byte[] both = new byte[a.Length + b.Length];
            a.CopyTo(both, 0);
            b.CopyTo(both, a.Length);
            return fromBytes(both, first.mHWnd);
        }

        #endregion

        #region Shell Information

        public string GetDisplayName()
        {
            SHFILEINFO info;
            getFileInfo(ShellFileInfoFlags.SHGFI_DISPLAYNAME, out info);
            return info.szDisplayName;
        }

        public string GetItemType()
        {
            SHFILEINFO info;
            getFileInfo(ShellFileInfoFlags.SHGFI_TYPENAME, out info);
            return info.szTypeName;
        }

        /// <summary>
        /// The file system path, or an empty string for an item that has none.
        /// </summary>
        public string GetPath()
        {
            StringBuilder path = new StringBuilder(MAX_PATH);
            if (!WindowsAPI.SHGetPathFromIDList(mPidl, path))
                return string.Empty;
            return path.ToString();
        }

        public Icon GetIcon(ShellFileInfoFlags flags)
        {
            SHFILEINFO info;
            getFileInfo(flags | ShellFileInfoFlags.SHGFI_ICON, out info);
            return info.hIcon == IntPtr.Zero ? null : Icon.FromHandle(info.hIcon);
        }

        /// <summary>
        /// The item's index in the system image list, or -1 when the shell gives none.
        /// </summary>
        public int GetIconIndex(ShellFileInfoFlags flags)
        {
            SHFILEINFO info;
            if (getFileInfo(flags | ShellFileInfoFlags.SHGFI_SYSICONINDEX, out info) == IntPtr.Zero)
                return -1;
            return info.iIcon;
        }

        #endregion

        public void Dispose()
        {
            if (mPidl != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mPidl);
            mPidl = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        #region Private Methods

        private IntPtr getFileInfo(ShellFileInfoFlags flags, out SHFILEINFO info)
        {
            return WindowsAPI.SHGetFileInfo(mPidl, 0, out info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)),
                                            flags | ShellFileInfoFlags.SHGFI_PIDL);
        }

        private int itemSize(int offset)
        {
            return (ushort)Marshal.ReadInt16(mPidl, offset);
        }

        private int itemOffset(int index)
        {
            int offset = 0;
            for (int i = 0; i < index; i++)
                offset += itemSize(offset);
            return offset;
        }

        private byte[] getBytes(int start, int length)
        {
            byte[] bytes = new byte[length];
            Marshal.Copy(mPidl + start, bytes, 0, length);
            return bytes;
        }

        private static ShellIDList fromBytes(byte[] items, IntPtr hWnd)
        {
            IntPtr pidl = Marshal.AllocCoTaskMem(items.Length + 2);
            Marshal.Copy(items, 0, pidl, items.Length);
            Marshal.WriteInt16(pidl, items.Length, 0);
            return new ShellIDList(pidl, hWnd);
        }

        #endregion
    }
}
