using System;

using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SeldaVio.MEX.Utils;

using SeldaVio.MEX.Utils.Win32;

namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// a folder or file node that references data through the Shell IFolder interface
    /// </summary>
    /// <remarks>does not require the file to be resident on the client computer</remarks>
    public class ExplorerItem
    {
        //Text shown in the first row of a list that when clicked navigates us to the parent folder
        private const string mFolderUpText = "..";

        #region Private Members

        private ShellIDList IDL; //Identifier for Relative IDL of this item, if it has one

        private static bool mEnableExtHash = true;

        private readonly ExplorerFolder m_sfParent;
        private readonly GetAttributeOfFlags mAttrs; //Attributes of this file once found to reduce call back to owner

        private readonly bool mFolderUp;

        private ShellIDList mAbsIDL; //Absolute IDL of the this item

        internal string mDisplayName;
        private FileSystemInfo mFsi;
        internal string mFullPath;
        private bool mIsFsiInitialized;
        private ListViewItem mLVI;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the ".." row. It has no IDL and no attributes, so attribute tests such as
        /// CanRename or IsLink return false for it.
        /// </summary>
        internal ExplorerItem(ExplorerFolder sfParent)
        {
            mFolderUp = true;
            mFsi = null;
            mAttrs = GetAttributeOfFlags.DROPEFFECT_NONE;
            m_sfParent = sfParent;
            mDisplayName = "";
            mFullPath = "";
            mLVI = null;
        }

        internal ExplorerItem(ShellIDList IDL, ExplorerFolder sfParent)
        {
            this.IDL = IDL;
            m_sfParent = sfParent;
            mFolderUp = false;
            mFsi = null;
            mAttrs = GetAttributeOfFlags.DROPEFFECT_NONE;
            mDisplayName = "";
            mFullPath = "";
            mLVI = null;
            // Items directly on the desktop already hold an absolute IDL. Deeper items combine the
            // parent's absolute IDL with their relative one.
            if (IsRelative())
                mAbsIDL = ShellIDList.Combine(sfParent.mAbsIDL, IDL);
            else
                mAbsIDL = IDL;
            // The desktop root has no parent folder to ask, so its attributes stay at none.
            if (IsDesktopFolder())
                return;

            // Attributes are asked of the parent folder once and kept, so the later flag tests
            // need no further shell calls.
            mAttrs = GetAttributeOfFlags.SFGAO_CANRENAME | GetAttributeOfFlags.SFGAO_LINK | GetAttributeOfFlags.SFGAO_FILESYSANCESTOR | GetAttributeOfFlags.SFGAO_FOLDER | GetAttributeOfFlags.SFGAO_FILESYSTEM;
            sfParent.GetAttributesOf(1, IDL, out mAttrs);
        }

        #endregion

        #region Internal Methods

        internal ExplorerFolder DesktopFolder
        {
            get
            {
                return ExplorerFolder.FromDesktop(mAbsIDL.hWindow);
            }
        }

        internal static bool EnableExtHashing
        {
            get
            {
                return mEnableExtHash;
            }
            set
            {
                mEnableExtHash = value;
            }
        }

        /// <summary>
        /// Gets FileSystem information about this item
        /// </summary>
        /// <remarks>
        /// Returns null if this item is not a Filesystem object
        /// either a folder or a file
        ///
        /// Return DirectoryInformation if this item is a folder
        /// Returns FileInformation if this item is a file
        /// </remarks>
        public FileSystemInfo FileSystemInfo
        {
            get
            {
                // Computed only once. A null result is kept as well, so a non-filesystem item is
                // never probed again.
                if (!mIsFsiInitialized)
                {
                    mIsFsiInitialized = true;
                    // Flag test: this is true only when SFGAO_FILESYSTEM is set in mAttrs.
                    if (!mAttrs.Equals(mAttrs | GetAttributeOfFlags.SFGAO_FILESYSTEM))
                        return null;

                    string fullPath = GetFullPath();

                    // A drive root such as "C:\" is treated as a directory without probing the
                    // disk. If neither File.Exists nor Directory.Exists holds, mFsi stays null.
                    if (isDriveLetterPattern(fullPath))
                        mFsi = new DirectoryInfo(fullPath); //It's a directory Info object (root directory)
                    else if (File.Exists(fullPath))
                        mFsi = new FileInfo(fullPath); //It's a FileInfo object
                    else if (Directory.Exists(fullPath))
                        mFsi = new DirectoryInfo(fullPath); //It's a directory Info object
                }
                return mFsi;
            }
        }

        /// <summary>
        /// Gets a ListViewItem created for this file/folder
        /// </summary>
        /// <remarks>
        /// This item will be null until called from a ToListViewItem method.
        ///
        /// That method will call this method as the last step allowing clients
        /// to retrieve the ListViewItem created later.
        ///
        /// This is required due to the asynchronous loading capability
        /// </remarks>
        public ListViewItem ListViewItem
        {
            get
            {
                return mLVI;
            }
        }

        internal ShellIDList MyAbsIDL
        {
            get
            {
                return mAbsIDL;
            }
        }

        internal ShellIDList MyIDL
        {
            get
            {
                return IDL;
            }
            set
            {
                IDL = value;
                // A new IDL, for example after a rename, means the absolute IDL must be rebuilt
                // the same way the constructor builds it.
                if (IsRelative())
                    mAbsIDL = ShellIDList.Combine(m_sfParent.mAbsIDL, IDL);
                else
                    mAbsIDL = IDL;
            }
        }

        /// <summary>
        /// The pretty name suitable for display
        /// </summary>
        public string GetDisplayName()
        {
            return GetDisplayName(true);
        }

        /// <summary>
        /// Returns the complete file system name (if any), NULL otherwise
        /// </summary>
        /// <remarks>
        /// The FileSystemInfo property retrieves a File/Directory object that
        /// has an built-in concept of a fully qualified path.
        /// </remarks>
        public string GetFullPath()
        {
            // An empty string marks "not yet computed". An item whose path really is empty is
            // looked up again on every call.
            if (mFullPath == string.Empty)
                mFullPath = getFullPathNonCached();
            return mFullPath;
        }

        /// <summary>
        /// Returns true if this node has no shell folder. i.e. it is the Desktop root Folder
        /// </summary>
        /// <remarks></remarks>
        public bool IsDesktopFolder()
        {
            return m_sfParent == null;
        }

        /// <summary>
        /// Returns if this item is a File type
        /// </summary>
        public bool IsFile()
        {
            return FileSystemInfo is FileInfo;
        }

        /// <summary>
        /// returns if this item has a File System Info structure
        /// </summary>
        public bool IsFileSystemItem()
        {
            return !(FileSystemInfo == null);
        }

        /// <summary>
        /// Returns if this item is a Folder, or able to be enumerated
        /// </summary>
        public bool IsFolder()
        {
            if (m_sfParent == null)
                return true;
            else
                return mAttrs.Equals(mAttrs | GetAttributeOfFlags.SFGAO_FOLDER);
        }

        /// <summary>
        ///  Folder or Folder Browsing (e.g. Zip archives)
        /// </summary>
        /// <param name="IncludeArchives"></param>
        public bool IsFolder(bool IncludeArchives)
        {
            bool isFolder = IsFolder();

            // With IncludeArchives false, a folder that is also a file, such as a zip archive,
            // counts as not a folder.
            if (!isFolder || IncludeArchives)
                return isFolder;
            if (IsFile())
                return false;
            return true;
        }

        /// <summary>
        /// Indicates if this object is the parent of the current shell folder
        /// used for navigation purposes in the UI
        /// </summary>
        public bool IsFolderUp()
        {
            return mFolderUp;
        }

        private string getDisplayName_NonCached()
        {
            if (mFolderUp)
                return mFolderUpText;
            else if (IsDesktopFolder())
                return mAbsIDL.GetDisplayName();
            else
                return getInFolderName();
        }

        /// <summary>
        /// Returns true if this item can be renamed by the user
        /// </summary>
        internal bool CanRename()
        {
            return mAttrs.Equals(mAttrs | GetAttributeOfFlags.SFGAO_CANRENAME);
        }

        /// <summary>
        /// Returns the ExplorerItem in a list view item
        /// </summary>
        /// <param name="lvi">list view item created by this object</param>
        internal static ExplorerItem FromListViewItem(ListViewItem lvi)
        {
            return (ExplorerItem)lvi.Tag;
        }

        /// <summary>
        /// Four flags in fixed order R, A, H, S. For example, a read-only archive file gives
        /// "RA--". Non-filesystem items and drive roots give an empty string.
        /// </summary>
        internal string GetAttrString()
        {
            if (!IsFileSystemItem() || IsDriveRoot())
                return "";

            FileAttributes attrs = FileSystemInfo.Attributes;
            string outStr = "";

            if (attrs.Equals(attrs | FileAttributes.ReadOnly))
                outStr += "R";
            else
                outStr += "-";
            if (attrs.Equals(attrs | FileAttributes.Archive))
                outStr += "A";
            else
                outStr += "-";
            if (attrs.Equals(attrs | FileAttributes.Hidden))
                outStr += "H";
            else
                outStr += "-";
            if (attrs.Equals(attrs | FileAttributes.System))
                outStr += "S";
            else
                outStr += "-";

            return outStr;
        }

        internal DateTime GetDate()
        {
            if (!IsFileSystemItem())
                return DateTime.MinValue;
            // LastWriteTime can throw, for example for an item that has gone or cannot be read.
            // MinValue then stands for "no date".
            try
            {
                return FileSystemInfo.LastWriteTime;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        internal string GetDateString(string format)
        {
            if (!IsFileSystemItem() || IsDriveRoot())
                return "";
            // Any failure while reading or formatting the date leaves the cell empty instead of
            // stopping the list.
            try
            {
                return FileSystemInfo.LastWriteTime.ToString(format);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Passing FromCache as false forces a fresh lookup and replaces the cached name.
        /// </summary>
        internal string GetDisplayName(bool FromCache)
        {
            if (!FromCache || mDisplayName == string.Empty)
                mDisplayName = getDisplayName_NonCached();

            return mDisplayName;
        }

        internal string GetEditingName()
        {
            return m_sfParent.GetDisplayNameOf(IDL, ShellGetDisplayNameOfFlags.SHGDN_INFOLDER | ShellGetDisplayNameOfFlags.SHGDN_FOREDITING);
        }

        internal string GetFileSystemName()
        {
            string fullPath = GetFullPath();
            // Path.GetFileName on "C:\" yields an empty string, so a drive root returns its full
            // path instead.
            if (IsDriveRoot())
                return fullPath; // x:\

            return Path.GetFileName(fullPath);
        }

        internal string GetFileType()
        {
            if (mFolderUp)
                return "Folder Up";
            else
                return mAbsIDL.GetItemType();
        }

        internal string GetFullAddressBarName()
        {
            // Order matters here. The desktop and system folders directly under the computer show
            // their display name, and everything else shows a path.
            if (IsDesktopFolder())
                return GetDisplayName();
            if (IsBelowDrives() || !IsSystemFolder())
                return GetFullName();

            //getting here means we are a SYSTEM folder just below "My Computer"
            return GetDisplayName();
        }

        internal string GetFullName()
        {
            if (IsFileSystemItem())
                return GetFullPath();

            string parseName = GetParsingName();
            // A parsing name beginning with \\ is a UNC-style path, and it is shown as it is.
            if (parseName.StartsWith(@"\\"))
                return parseName;

            return GetDisplayName();
        }

        // builds a parsing path for the item
        internal string GetLongParsingName()
        {
            if (IsDesktopFolder())
                return string.Empty;

            string parseName = GetParsingName();
            if (parseName.StartsWith(@"\\"))
                return parseName; // it is a CD or network UNC path

            return getLongParsingName_();
        }

        internal ExplorerFolder GetParentShellFolder()
        {
            if (IsDesktopFolder())
                return DesktopFolder;

            // The ".." row stands for the parent of its own folder. That is only reachable when
            // the folder is relative, so an absolute folder throws.
            if (!mFolderUp)
                return m_sfParent;
            if (m_sfParent.IsRelative())
                return m_sfParent.GetParentShellFolder();

            throw new Exception("Cannot get parent ShellFolder for an absolute IDL");
        }

        internal string GetParsingName()
        {
            return DesktopFolder.GetDisplayNameOf(mAbsIDL, ShellGetDisplayNameOfFlags.SHGDN_FORPARSING);
        }

        internal string GetShortAddressBarName()
        {
            if (IsDesktopFolder())
                return GetDisplayName();
            return m_sfParent.GetDisplayNameOf(IDL, ShellGetDisplayNameOfFlags.SHGDN_INFOLDER | ShellGetDisplayNameOfFlags.SHGDN_FORADDRESSBAR);
        }

        internal long GetSize()
        {
            if (!IsFileSystemItem() || IsFolder(false))
                return 0;
            return ((FileInfo)FileSystemInfo).Length;
        }

        internal string GetSizeString()
        {
            if (!IsFile())
                return "";
            return ((FileInfo)FileSystemInfo).Length.ToString();
        }

        internal Icon GetSystemIcon(bool pAsSmallIcon)
        {
            if (mFolderUp)
                return null;

            ShellFileInfoFlags flags = ShellFileInfoFlags.SHGFI_LARGEICON;
            if (pAsSmallIcon)
                flags |= ShellFileInfoFlags.SHGFI_SMALLICON;
            if (IsLink())
                flags |= ShellFileInfoFlags.SHGFI_LINKOVERLAY;

            return mAbsIDL.GetIcon(flags);
        }

        /// <summary>
        /// Returns the system index of the IImageList's icon for this file. Returns -1 on error
        /// </summary>
        /// <param name="pSmallIcon">Use small or large icons</param>
        internal int GetSystemIconIndex(bool pSmallIcon)
        {
            // The ".." row always uses icon index 1 and skips the shell lookup.
            if (mFolderUp)
                return 1;

            ShellFileInfoFlags flags = ShellFileInfoFlags.SHGFI_LARGEICON;
            if (pSmallIcon)
                flags |= ShellFileInfoFlags.SHGFI_SMALLICON;
            return mAbsIDL.GetIconIndex(flags);
        }

        /// <summary>
        /// return if this item has any child items
        /// </summary>
        /// <remarks></remarks>
        internal bool HasSubFolders()
        {
            if (m_sfParent == null)
                return true;
            return GetAttributeValue(GetAttributeOfFlags.SFGAO_HASSUBFOLDER);
        }

        internal bool IsBrowsableFile()
        {
            return IsFolder() && IsFile();
        }

        internal bool IsBrowseable()
        {
            if (m_sfParent == null)
                return true;
            else
                return mAttrs.Equals(mAttrs | GetAttributeOfFlags.SFGAO_BROWSABLE);
        }

        internal bool IsDriveRoot()
        {
            return (FileSystemInfo is DirectoryInfo) && isDriveLetterPattern(GetFullPath());
        }

        internal bool IsFileSystemAncestor()
        {
            if (m_sfParent == null)
                return true;
            else
                return mAttrs.Equals(mAttrs | GetAttributeOfFlags.SFGAO_FILESYSANCESTOR);
        }

        internal bool IsLink()
        {
            return mAttrs.Equals(mAttrs | GetAttributeOfFlags.SFGAO_LINK);
        }

        /// <summary>
        /// indicates if this item is relatively located below another item
        /// </summary>
        /// <remarks>
        /// items can either be below other items or directly on the desktop
        ///
        /// e.g.
        ///if (An item directly on the desktop) return false;
        /// IsRelative() == False
        ///
        /// else if (An item below another item) return true;
        /// e.g. C:\temp\mynewfile.txtIsRelative() == True
        /// </remarks>
        internal bool IsRelative()
        {
            return !IsDesktopFolder() && !m_sfParent.IsDesktopFolder();
        }

        internal bool IsSystemFolder()
        {
            if (!IsFolder())
                return false;
            string path = GetFullPath();
            // An empty path, as for a virtual shell item, counts as a system folder.
            if (path.Length == 0)
                return true;
            return WindowsAPI.PathIsSystemFolder(path, 0) > 0;
        }

        internal bool Rename(string NewName)
        {
            ShellIDList newIDL = m_sfParent.SetNameOf(MyIDL, NewName);
            if (newIDL != null)
                MyIDL = newIDL;
            // SetNameOf gives null when the rename fails. The item then keeps its old IDL and
            // false is returned.
            return !(newIDL == null);
        }

        internal ListViewItem ToListViewItem(SystemIconManager pSim)
        {
            // Tag links the row back to this item so FromListViewItem can recover it.
            string[] colItems = { GetDisplayName() };
            ListViewItem lvi = getListViewItem(colItems, pSim);
            lvi.Tag = this;
            mLVI = lvi;
            return lvi;
        }

        internal ListViewItem ToListViewItem(Columns pCols, string pDateFormatString, SystemIconManager pSim)
        {
            // The column text must follow the visible column order: name, size, type, date,
            // attributes. A capacity of 5 covers all of them.
            var colItems = new System.Collections.Generic.List<string>(5);
            colItems.Add(GetDisplayName());
            if (pCols.SizeColumn.Visible)
                colItems.Add(GetSizeString());
            if (pCols.FileTypeColumn.Visible)
                colItems.Add(GetFileType());
            if (pCols.ModifiedDateColumn.Visible)
                colItems.Add(GetDateString(pDateFormatString));
            if (pCols.AttributsColumn.Visible)
                colItems.Add(GetAttrString());

            return getListViewItem(colItems.ToArray(), pSim);
        }

        internal ListViewItem ToFolderUpListViewItem()
        {
            ListViewItem lvi = new ListViewItem(mFolderUpText);
            lvi.Tag = this;
            mLVI = lvi;
            return lvi;
        }

        /// <summary>
        /// Attempts to retrieve an instance of an ExplorerFolder from this instance
        /// </summary>
        /// <remarks>
        /// returns NULL if this object is a File and not a Directory etc
        /// </remarks>
        internal ExplorerFolder ToShellIFolder()
        {
            // Every failure, including the ".." case, is rethrown with the item's full name, and
            // the original exception is kept as the inner one.
            try
            {
                if (m_sfParent == null)
                    return DesktopFolder;
                if (mFolderUp)
                    throw new Exception("Folder Up item is not a valid ExplorerFolder");
                return ExplorerFolder.FromRelativeIDL(m_sfParent, IDL);
            }
            catch (Exception e)
            {
                throw new Exception("This ExplorerItem cannot be converted to ExplorerFolder: " + GetFullName(), e);
            }
        }

        #endregion

        #region Private Methods

        private bool GetAttributeValue(GetAttributeOfFlags attr)
        {
            GetAttributeOfFlags attr2 = attr;
            // Queries the parent folder afresh instead of using the cached mAttrs.
            m_sfParent.GetAttributesOf(1, IDL, out attr2);
            return attr2.Equals(attr2 | attr);
        }

        private string getFullPathNonCached()
        {
            // The ".." row takes the path of the folder it sits in.
            if (mFolderUp)
                return m_sfParent.GetFullPath();
            // Note: I avoided/removed any "try/catch" on GetParsingName/GetPath
            // as this method might throw some exception that the caller has to handle anyway
            return mAbsIDL.GetPath();
        }

        private string getInFolderName()
        {
            // A failed name lookup yields an empty display name instead of an exception.
            try
            {
                return m_sfParent.GetDisplayNameOf(IDL, ShellGetDisplayNameOfFlags.SHGDN_INFOLDER);
            }
            catch
            {
                return "";
            }
        }

        internal string GetInFolderParsingName()
        {
            ExplorerFolder parentFolder = GetParentShellFolder();
            return parentFolder.GetDisplayNameOf(IDL, ShellGetDisplayNameOfFlags.SHGDN_INFOLDER | ShellGetDisplayNameOfFlags.SHGDN_FORPARSING);
        }

        private ListViewItem getListViewItem(string[] colItems, SystemIconManager pSim)
        {
            int index = -1;
            if (pSim != null)
                index = pSim.GetSystemIconIndex(this);
            ListViewItem lvi = new ListViewItem(colItems, index);
            lvi.Tag = this;
            mLVI = lvi;
            return lvi;
        }

        private string getLongParsingName_()
        {
            if (IsDesktopFolder())
                return string.Empty;

            ExplorerFolder parentFolder = GetParentShellFolder();
            if (parentFolder.IsDesktopFolder())
                return GetInFolderParsingName();

            // Recurses up to the folder directly below the desktop. The trailing backslash is
            // trimmed so that "C:\" plus "temp" gives "C:\temp" and not "C:\\temp".
            string parentParseName = parentFolder.getLongParsingName_().TrimEnd(@"\".ToCharArray());
            return parentParseName + @"\" + GetInFolderParsingName();
        }

        private bool IsBelowDrives()
        {
            if (IsDesktopFolder())
                return false;
            if (IsDriveRoot())
                return true;
            return m_sfParent.IsDriveRoot();
        }

        private static bool isDriveLetterPattern(string pPath)
        {
            // Accepts only the form "X:\": three characters, where the first is a letter. For
            // example, "c:\" passes after ToUpper, while "C:" and "C:\a" fail.
            if (pPath == null || pPath.Length != 3 || (pPath.Substring(1) != @":\"))
                return false; // must be the correct format
            var driveLetter = pPath.ToUpper()[0];
            return driveLetter >= 'A' && driveLetter <= 'Z';
        }

        #endregion
    }
}
