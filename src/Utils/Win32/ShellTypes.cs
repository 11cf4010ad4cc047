using System;
using System.Runtime.InteropServices;

namespace SeldaVio.MEX.Utils.Win32
{
    #region Structures

    /// <summary>
    /// A string handed back by IShellFolder.GetDisplayNameOf: uType, then a union of pOleStr,
    /// uOffset and cStr[260] at pointer alignment. Only StrRetToStr reads it.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 272)]
    public struct STRRET
    {
        [FieldOffset(0)]
        public uint uType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    #endregion

    #region Flags

    [Flags]
    public enum ShellFileInfoFlags : uint
    {
        SHGFI_LARGEICON = 0x000000,
        SHGFI_SMALLICON = 0x000001,
        SHGFI_PIDL = 0x000008,
        SHGFI_ICON = 0x000100,
        SHGFI_DISPLAYNAME = 0x000200,
        SHGFI_TYPENAME = 0x000400,
        SHGFI_SYSICONINDEX = 0x004000,
        SHGFI_LINKOVERLAY = 0x008000
    }

    /// <summary>
    /// SFGAO attributes asked of IShellFolder.GetAttributesOf; DROPEFFECT_NONE asks for none.
    /// </summary>
    [Flags]
    public enum GetAttributeOfFlags : uint
    {
        DROPEFFECT_NONE = 0,
        SFGAO_CANRENAME = 0x00000010,
        SFGAO_LINK = 0x00010000,
        SFGAO_BROWSABLE = 0x08000000,
        SFGAO_FILESYSANCESTOR = 0x10000000,
        SFGAO_FOLDER = 0x20000000,
        SFGAO_FILESYSTEM = 0x40000000,
        SFGAO_HASSUBFOLDER = 0x80000000
    }

    [Flags]
    public enum ShellGetDisplayNameOfFlags : uint
    {
        SHGDN_NORMAL = 0x0000,
        SHGDN_INFOLDER = 0x0001,
        SHGDN_FOREDITING = 0x1000,
        SHGDN_FORADDRESSBAR = 0x4000,
        SHGDN_FORPARSING = 0x8000
    }

    [Flags]
    public enum ShellEnumFlags : uint
    {
        SHCONTF_FOLDERS = 0x0020,
        SHCONTF_NONFOLDERS = 0x0040,
        SHCONTF_INCLUDEHIDDEN = 0x0080
    }

    /// <summary>
    /// Which children a folder lists; the values are those of ShellEnumFlags.
    /// </summary>
    [Flags]
    public enum ShellItemFilter : uint
    {
        Folders = ShellEnumFlags.SHCONTF_FOLDERS,
        NonFolders = ShellEnumFlags.SHCONTF_NONFOLDERS,
        Hidden = ShellEnumFlags.SHCONTF_INCLUDEHIDDEN
    }

    /// <summary>
    /// CSIDL numbers of the special folders.
    /// </summary>
    public enum SpecialFolder : uint
    {
        Desktop = 0x0000,
        MyDocuments = 0x0005
    }

    #endregion
}
