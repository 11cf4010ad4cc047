/*
 * Wraps a shell folder's IShellFolder COM interface and builds folders from the desktop, from
 * special folders, from parsed paths or from absolute ID lists. An absolute list is resolved by
 * stripping its last item, resolving that parent list the same way, and binding the stripped item
 * against the resulting parent, until an empty list yields the desktop. The desktop folder is
 * created once, cached in a static field and shared; Dispose never releases its interface.
 * Instance methods pass calls through to the interface and turn failed HRESULTs into exceptions,
 * nulls or zero.
 */
namespace SeldaVio.MEX.Explorer
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    using SeldaVio.MEX.Utils.Win32;

    /// <summary>
    /// represents a COM Interface to a Shell Folder
    /// </summary>
    internal class ExplorerFolder : ExplorerItem, IDisposable
    {
        /// <summary>
        /// Recurses through GetParentShellFolder. For a three-item list it resolves the two-item
        /// list, then the one-item list, then the empty list (the desktop), and binds one relative
        /// item at each step back down. Each bound folder gets the folder above it as its parent.
        /// </summary>
        public static ExplorerFolder FromAbsoluteIDL(IntPtr hWnd, ShellIDList absIDL)
        {
            ShellIDList relative = absIDL.GetRelativeIDL();
            ExplorerFolder absoluteParent = GetParentShellFolder(absIDL);

            return FromRelativeIDL(
                       absoluteParent,
                       relative);
        }
        /// <summary>
        /// Filled by the first FromDesktop call and returned by every later one. Dispose checks
        /// against it so the shared interface is not released.
        /// </summary>
        static private ExplorerFolder mDesktopFolder = null;
        public ExplorerFolder(IShellFolder me, ExplorerFolder parent, ShellIDList meIDL) : base(meIDL, parent)
        {
            isf = me;

        }
        /// <summary>
        /// Dispose(bool) ignores its flag, so the finalizer releases the interface too, except for
        /// the cached desktop.
        /// </summary>
        ~ExplorerFolder()
        {
            Dispose(false);
        }
        public IShellFolder Interface
        {
            get
            {
                return isf;
            }
        }
        /// <summary>
        /// Once the cache is filled, later calls return the same object and ignore the hWnd they
        /// pass. The stored ID list keeps the first caller's window handle, which MyIDL.hWindow
        /// supplies later.
        /// </summary>
        public static ExplorerFolder FromDesktop(IntPtr hWnd)
        {
            //if Desktop has already been initialized don't do it again
            if (mDesktopFolder != null) return mDesktopFolder;

            IntPtr pIDL;
            // The desktop also serves as the root for every absolute ID list.
            int result = WindowsAPI.SHGetSpecialFolderLocation(hWnd,
                                                               (uint)SpecialFolder.Desktop, out pIDL);
            if (WindowsAPI.FAILED(result))
                throw new Exception("Failed to get desktop folder location");

            //get Desktop IShellFolder
            mDesktopFolder = new ExplorerFolder(
                GetDesktopIShellFolder(),
                null,
                new ShellIDList(pIDL, hWnd));

            return mDesktopFolder;
        }
        /// <summary>
        /// A null path throws ArgumentNullException and an empty path returns the desktop.
        /// Otherwise the desktop parses the path into an absolute ID list, which is then resolved
        /// folder by folder.
        /// </summary>
        public static ExplorerFolder FromParsingDisplayName(IntPtr hWnd, string FullPath)
        {
            if (FullPath == null) throw new ArgumentNullException("FullPath");

            ExplorerFolder oDesktopFolder = FromDesktop(hWnd);
            if (FullPath.Length == 0) return oDesktopFolder;

            try
            {
                //get IDList for absPath
                ShellIDList absIDL = oDesktopFolder.ParseDisplayName(hWnd, FullPath);

                //get SIF from IDList
                return FromAbsoluteIDL(hWnd, absIDL);
            }
            catch
            {
                // Any failure from parsing or binding is replaced by this generic exception, so
                // the original cause is lost.
                throw new Exception("FromParsingDispalyName Failed");
            }
        }
        /// <summary>
        /// Creates an ExplorerFolder from a Relative ID List
        /// </summary>
        /// <param name="sifParent">The ExplorerFolder which is to be used as the parent</param>
        /// <param name="relativeIDL">The relative ID List which is to be bounded to.</param>
        /// <returns>An ExplorerFolder object representing the IDList, which to to be relative to the
        /// passed in Parent ExplorerFolder object.</returns>
        public static ExplorerFolder FromRelativeIDL(ExplorerFolder sifParent, ShellIDList relativeIDL)
        {
            // The new folder keeps relativeIDL as its own list and sifParent as its parent.
            return sifParent.BindToObject(relativeIDL);
        }
        /// <summary>
        /// Desktop goes straight to the cache. Every other value gets an absolute ID list from
        /// SHGetSpecialFolderLocation and is resolved through its parent chain.
        /// </summary>
        public static ExplorerFolder FromSpecialFolder(IntPtr hWnd, SpecialFolder folder)
        {
            if (folder == SpecialFolder.Desktop)
                return FromDesktop(hWnd);

            IntPtr pIDL;
            int result = WindowsAPI.SHGetSpecialFolderLocation(hWnd,
                                                               (uint)folder, out pIDL);
            if (WindowsAPI.FAILED(result))
                throw new Exception("Failed to get special folder location");

            return FromAbsoluteIDL(hWnd, new ShellIDList(pIDL, hWnd));
        }
        /// <summary>
        /// Creates an ExplorerFolder from a SpecialFolderName. Special folders include: Desktop, MyDocuments.
        /// </summary>
        /// <param name="hWnd">The window handle to relate the action to.</param>
        /// <param name="SpecialFolderName">SpecialFolderName - if SpecialFolderName is 0 length, then the Desktop special folder is returned.</param>
        /// <returns>ExplorerFolder representing the Special Folder.</returns>
        public static ExplorerFolder FromSpecialFolderName(IntPtr hWnd, string SpecialFolderName)
        {
            if (SpecialFolderName == null) throw new ArgumentNullException("SpecialFolderName");
            if (SpecialFolderName == "Desktop" || SpecialFolderName.Length == 0)
                return FromDesktop(hWnd);

            ExplorerFolder sf = null;
            // Tries each SpecialFolder value in declaration order and returns the first folder
            // whose display name equals the requested name after both are upper-cased. A value
            // that throws, for example one with no location on this system, is skipped by the
            // empty catch.
            foreach (SpecialFolder folder in Enum.GetValues(typeof(SpecialFolder)))
            {
                try
                {
                    sf = FromSpecialFolder(hWnd, folder);
                    if (sf.GetDisplayName().ToUpper() == SpecialFolderName.ToUpper())
                        return sf;
                    // A folder that does not match is released. When it is the cached desktop,
                    // Dispose leaves its interface alone.
                    sf.Dispose();
                }
                // ReSharper disable EmptyGeneralCatchClause
                catch
                {//just ignore stuff we don't recognise
                }
                // ReSharper restore EmptyGeneralCatchClause
            }

            // Reached only when no enum value produced a folder with a matching name.
            throw new Exception("Matching special folder not found");
        }
        /// <summary>
        /// The count check rejects a list that did not shrink, such as an empty list that cannot be
        /// stripped. A one-item list strips to an empty list, and its parent is then the desktop.
        /// </summary>
        public static ExplorerFolder GetParentShellFolder(ShellIDList absIDL)
        {
            ShellIDList parentIL = absIDL.StripLastChild();

            if (parentIL.GetCount() >= absIDL.GetCount())
                throw new ArgumentException(
                    "Failed to strip last child of absolute ID List, Name=" +
                    absIDL.GetDisplayName());

            if (parentIL.Length != 0)
                return FromAbsoluteIDL(absIDL.hWindow, parentIL);
            return FromDesktop(absIDL.hWindow); //empty list - return desktop
        }
        /// <summary>
        /// The finalizer is suppressed before the interface is released.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }
        /// <summary>
        /// Requests the child's IShellFolder by the interface type's GUID, which works only when
        /// the item is itself a folder. A failed HRESULT throws.
        /// </summary>
        public ExplorerFolder BindToObject(ShellIDList idList)
        {
            IShellFolder iSF = null;

            Guid guid = typeof(IShellFolder).GUID;

            int result = isf.BindToObject(idList.Handle, IntPtr.Zero,
                                          ref guid, out iSF);
            if (WindowsAPI.FAILED(result))
                throw new Exception("BindToObject failed");

            return new ExplorerFolder(iSF, this, idList);
        }
        /// <summary>
        /// The filter is cast straight to ShellEnumFlags, so the two enums must share bit values. A
        /// null enumerator throws before any enumeration starts.
        /// </summary>
        public ExplorerItem[] Children(ShellItemFilter filter)
        {
            IEnumIDList eidl = EnumObjects((ShellEnumFlags)filter);
            if (eidl == null)
                throw new Exception("Failed to enumerate children");

            ArrayList arrayList = new ArrayList();
            IntPtr pidl;
            uint numObj;
            // Fetches one pidl per call and stops at the first non-zero HRESULT, which covers both
            // the end of the list and an error.
            while (0 == eidl.Next(1, out pidl, out numObj))
            {
                arrayList.Add(pidl);
            }
            // The enumerator is released before the items are built. Each item is wrapped with
            // this folder as its parent and this folder's window handle.
            Marshal.ReleaseComObject(eidl);
            IntPtr[] oPidl = (IntPtr[])arrayList.ToArray(typeof(IntPtr));
            ExplorerItem[] children = new ExplorerItem[oPidl.Length];
            for (int i = 0; i < oPidl.Length; i++)
                children[i] = new ExplorerItem(new ShellIDList(oPidl[i], MyIDL.hWindow), this);

            return children;
        }
        /// <summary>
        /// Return the children of this IShellFolder - using the default filters
        /// </summary>
        /// <returns>An array of objects containing an ItemIDList and IsFolder status</returns>
        public ExplorerItem[] Children()
        {
            // Hidden items are included by default.
            ShellItemFilter filter = ShellItemFilter.Folders | ShellItemFilter.NonFolders | ShellItemFilter.Hidden;
            return Children(filter);
        }
        /// <summary>
        /// Only the last item of each list is compared, so both lists must name direct children of
        /// this folder. A failed call is reported as equal. Otherwise the sign of the HRESULT's
        /// code, read as a signed 16-bit value, gives the order; for example, a low word of 0xFFFF
        /// reads as -1 and returns -1.
        /// </summary>
        public int CompareIDs(int lparam, ShellIDList shellIDList1, ShellIDList shellIDList2)
        {
            IntPtr a = shellIDList1.GetLastChild();
            IntPtr b = shellIDList2.GetLastChild();

            int result = isf.CompareIDs(lparam, a, b);
            if (WindowsAPI.FAILED(result))
                return 0; //items are the same.

            short hresult = WindowsAPI.HRESULT_CODE(result);
            if (hresult < 0)
                return -1;
            if (hresult > 0)
                return 1;
            return 0;
        }
        /// <summary>
        /// The HRESULT is ignored. On failure the null enumerator is returned and Children turns it
        /// into an exception.
        /// </summary>
        public IEnumIDList EnumObjects(ShellEnumFlags flags)
        {
            IEnumIDList eidl = null;
            isf.EnumObjects(MyIDL.hWindow, flags, out eidl);

            return eidl;
        }
        /// <summary>
        /// Passes the address of one pidl, so count should be 1.
        /// </summary>
        public void GetAttributesOf(uint count, ShellIDList idList, out GetAttributeOfFlags attributes)
        {
            IntPtr a = idList.Handle;

            isf.GetAttributesOf(count, ref a, out attributes);
        }
        public string GetDisplayNameOf(ShellIDList idList, ShellGetDisplayNameOfFlags flags)
        {
            STRRET lStr = new STRRET();

            IntPtr pidl = idList.Handle;

            if (WindowsAPI.FAILED(isf.GetDisplayNameOf(pidl, flags, out lStr)))
                throw new Exception("GetDisplayNameOf failed");

            IntPtr pszName;
            // StrRetToStr allocates the string with the COM task allocator. It is copied into a
            // managed string and then freed with FreeCoTaskMem.
            if (WindowsAPI.FAILED(WindowsAPI.StrRetToStr(ref lStr, pidl, out pszName)))
                throw new Exception("StrRetToStr failed");

            string ret = Marshal.PtrToStringAuto(pszName);
            Marshal.FreeCoTaskMem(pszName);

            return ret;
        }
        /// <summary>
        /// Returns the raw HRESULT as an unsigned value without checking it.
        /// </summary>
        public uint GetUIObjectOf(IntPtr hWnd, uint count, ref IntPtr[] idList, Guid riid, out IContextMenu iUnknown)
        {
            return isf.GetUIObjectOf(hWnd, count, idList, ref riid, IntPtr.Zero, out iUnknown);
        }
        /// <summary>
        /// No attributes are requested and the eaten count is unused. The returned list is relative
        /// to this folder, so it is absolute only when this folder is the desktop, which
        /// FromParsingDisplayName relies on.
        /// </summary>
        public ShellIDList ParseDisplayName(IntPtr hWnd, string pszDisplayName)
        {
            uint eaten;
            uint attributes = 0;
            IntPtr pidl;
            int result = isf.ParseDisplayName(hWnd, IntPtr.Zero,
                                              pszDisplayName, out eaten,
                                              out pidl, ref attributes);
            if (WindowsAPI.FAILED(result))
                throw new Exception("ParseDisplayName failed");

            return new ShellIDList(pidl, hWnd);
        }
        /// <summary>
        /// Renames the item and returns its new ID list. A failure returns null instead of
        /// throwing.
        /// </summary>
        public ShellIDList SetNameOf(ShellIDList idList, string newName)
        {
            IntPtr pidl;
            int hr = isf.SetNameOf(
                MyIDL.hWindow, idList.Handle, newName, ShellGetDisplayNameOfFlags.SHGDN_NORMAL,
                out pidl);

            if (WindowsAPI.FAILED(hr))
                return null;

            return new ShellIDList(pidl, MyIDL.hWindow);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The cached desktop folder is shared by every caller, so its interface stays.
            if (this != mDesktopFolder)
                Marshal.ReleaseComObject(isf);
        }
        /// <summary>
        /// Called only by FromDesktop, once, when the cache is first filled.
        /// </summary>
        static private IShellFolder GetDesktopIShellFolder()
        {
            IShellFolder oDesktopFolder;

            int result = WindowsAPI.SHGetDesktopFolder(out oDesktopFolder);
            if (WindowsAPI.FAILED(result))
                throw new Exception("Failed to get Desktop folder");

            return oDesktopFolder;
        }
        /// <summary>
        /// Set once in the constructor and released by Dispose unless this is the cached desktop.
        /// </summary>
        private readonly IShellFolder isf;
    }
}
