using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SeldaVio.MEX.Utils.Win32;

namespace SeldaVio.MEX.Explorer
{
	/// <summary>
	/// A collection of shell-based utility functions.
	/// </summary>
	internal sealed class ShellTools 
	{
		//
		//
		// Member functions.
		#region Member Functions
		/// <summary>
		/// Loads the system image list.
		/// </summary>
		/// <returns>A handle to the system image list.</returns>
		internal static IntPtr GetSystemImageListHandle(ShellFileInfoFlags IconSize)
		{
			SHFILEINFO shInfo = new SHFILEINFO();

			//Request the system icon index in the requested icon size
			ShellFileInfoFlags flags = ShellFileInfoFlags.SHGFI_SYSICONINDEX | ShellFileInfoFlags.SHGFI_PIDL | IconSize;

			//lets get a handle to the desktop folder
			IntPtr pIDL;
			WindowsAPI.SHGetSpecialFolderLocation(IntPtr.Zero,(uint)SpecialFolder.Desktop,out pIDL);
			
			// SHGFI_SYSICONINDEX makes SHGetFileInfo return the shared system image list handle
			// rather than one icon; the desktop item only serves as a path to reach it.
			IntPtr hImgSmall = WindowsAPI.SHGetFileInfo(pIDL,0,out shInfo,
				(uint)Marshal.SizeOf(shInfo),flags);

			// Wrapping the ID list lets ShellIDList release it; this happens before the failure
			// check so it is released on both paths.
			new ShellIDList(pIDL, IntPtr.Zero).Dispose();

			if (hImgSmall==IntPtr.Zero)
				throw new Exception("GetSystemImageListHandle failed");

			return hImgSmall;		
		}

		/// <summary>
		/// Sets the listview's image lists.
		/// </summary>
		/// <param name="lv">The list view that receives the system image lists.</param>
		internal static void SetListViewImageLists(ListView lv)
		{
			// The small list backs the small-icon, list and details views; the normal list backs
			// large-icon view.
			WindowsAPI.SendMessage(new HandleRef(null, lv.Handle), WindowsAPI.LVM_SETIMAGELIST,	
			(uint)WindowsAPI.LVSIL_SMALL, new HandleRef(null,GetSystemImageListHandle(ShellFileInfoFlags.SHGFI_SMALLICON)));

			WindowsAPI.SendMessage(new HandleRef(null, lv.Handle), WindowsAPI.LVM_SETIMAGELIST,	
			(uint)WindowsAPI.LVSIL_NORMAL, new HandleRef(null,GetSystemImageListHandle(ShellFileInfoFlags.SHGFI_LARGEICON)));
		}
		#endregion // Member Functions
	}
}
