/*
 * Declares the shell COM interfaces used to parse names, enumerate a folder's children, read their
 * attributes and names, rename them and get their context menus. Every method is PreserveSig, so
 * callers receive the raw HRESULT and must test it themselves instead of relying on exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SeldaVio.MEX.Utils.Win32
{
    /// <summary>
    /// A folder of the shell namespace. The methods keep the order of the COM vtable.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E6-0000-0000-C000-000000000046")]
    public interface IShellFolder
    {
        /// <summary>
        /// On success ppidl receives a new item ID list for the parsed name, and pchEaten receives
        /// how many characters were consumed; pdwAttributes is both input and output.
        /// </summary>
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                             out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);

        /// <summary>
        /// Gives an IEnumIDList over the children selected by grfFlags, for example folders only or
        /// also hidden items.
        /// </summary>
        [PreserveSig]
        int EnumObjects(IntPtr hwnd, ShellEnumFlags grfFlags, out IEnumIDList ppenumIDList);

        /// <summary>
        /// riid selects the interface to bind to; the result is typed as IShellFolder, so only that
        /// interface's id fits.
        /// </summary>
        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IShellFolder ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

        /// <summary>
        /// apidl is passed by reference as a pointer to the first element of the array, so cidl
        /// tells the shell how many IDs follow from there.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf(uint cidl, ref IntPtr apidl, out GetAttributeOfFlags rgfInOut);

        /// <summary>
        /// The array length is taken from cidl (SizeParamIndex 1), so cidl must equal apidl.Length.
        /// This method returns its HRESULT as uint, so a failure code comes out as a large positive
        /// number, not a negative one.
        /// </summary>
        [PreserveSig]
        uint GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
                           ref Guid riid, IntPtr rgfReserved, out IContextMenu ppv);

        /// <summary>
        /// The name arrives as a STRRET and needs StrRetToStr to become a string.
        /// </summary>
        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, ShellGetDisplayNameOfFlags uFlags, out STRRET pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName,
                      ShellGetDisplayNameOfFlags uFlags, out IntPtr ppidlOut);
    }

    /// <summary>
    /// Enumerates the ID lists of a folder's children.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F2-0000-0000-C000-000000000046")]
    public interface IEnumIDList
    {
        /// <summary>
        /// rgelt holds a single pointer, so celt must be 1; pceltFetched tells whether an item came
        /// back.
        /// </summary>
        [PreserveSig]
        int Next(uint celt, out IntPtr rgelt, out uint pceltFetched);

        [PreserveSig]
        int Skip(uint celt);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IEnumIDList ppenum);
    }

    /// <summary>
    /// The shell's context menu of one or more items.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E4-0000-0000-C000-000000000046")]
    public interface IContextMenu
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);

        [PreserveSig]
        int InvokeCommand(IntPtr pici);

        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved, StringBuilder pszName, uint cchMax);
    }
}
