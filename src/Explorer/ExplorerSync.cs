/*
 * Pairs one file explorer with one drive explorer so that a folder change in either is copied to
 * the other. Sync is the entry point: it drops any pairing either control already holds through
 * its mExplorerSync back reference, then builds a new pairing. The new pairing links both
 * controls, copies the folder once and subscribes to both FolderChanged events. Passing null for
 * one side only unlinks the other side's pairing.
 */
using System;

namespace SeldaVio.MEX.Explorer
{
	/// <summary>
	/// Keeps an instance of FileExplorer and DriveExplorer in sync.
	/// </summary>
	internal class ExplorerSync
	{
		private FileExplorer pFileExplorer;
		private DriveExplorer pDriveExplorer;
		private bool Synced;

		public static void Sync(FileExplorer fe,DriveExplorer de)
		{
			if(fe==null && de==null) return;

			ExplorerSync sh = (fe==null)?(de.mExplorerSync):(fe.mExplorerSync);
			
			if(sh!=null)
			{
				// The same two controls are already paired, so re-subscribing and re-copying the
				// folder are skipped.
				if(sh.FileExplorer==fe && sh.DriveExplorer==de) return;

				sh.UnSync();

			}

			// The drive explorer's own old pairing is dropped as well.
			if(fe!=null && de!=null && de.mExplorerSync!=null) de.mExplorerSync.UnSync();

			if(fe!=null && de!=null) new ExplorerSync(fe,de);
		}		

		public void SyncByDriveEx()
		{			
			// The folder is only copied once the file explorer has a handle and the drive explorer
			// has loaded.
			if(pFileExplorer.mIsHandleCreated && pDriveExplorer.mLoaded)
				pFileExplorer.CurFolder = pDriveExplorer.CurFolder;
		}

		public void SyncByFileEx()
		{			
			if(pFileExplorer.mIsHandleCreated && pDriveExplorer.mLoaded)
				pDriveExplorer.CurFolder = pFileExplorer.CurFolder;
		}

		private ExplorerSync(FileExplorer fe,DriveExplorer de)
		{
			pFileExplorer=fe;
			pDriveExplorer=de;

			de.mExplorerSync=this;
			fe.mExplorerSync=this;

			// On pairing, the drive explorer's folder wins.
			if(fe.mIsHandleCreated) SyncByDriveEx();

			Synced=true;

			fe.FolderChanged+=new EventHandler(FileExplorer_FolderChanged);
			de.FolderChanged+=new EventHandler(DriveExplorer_FolderChanged);
		}

		public void FileExplorer_FolderChanged(object sender, EventArgs e)
		{
			// UnSync clears Synced and detaches these handlers, so an unlinked instance stops
			// copying folders.
			if(Synced) SyncByFileEx();
		}
		
		public void DriveExplorer_FolderChanged(object sender, EventArgs e)
		{
			if(Synced) SyncByDriveEx();
		}

		public FileExplorer FileExplorer
		{
			get { return(pFileExplorer); }
		}

		public DriveExplorer DriveExplorer
		{
			get { return(pDriveExplorer); }
		}

		private void UnSync()
		{
			pFileExplorer.mExplorerSync=null;
			pDriveExplorer.mExplorerSync=null;
			Synced=false;
			// A new delegate over the same target and method compares equal, so this removes the
			// handler added in the constructor.
			pFileExplorer.FolderChanged-=new EventHandler(FileExplorer_FolderChanged);
			pDriveExplorer.FolderChanged-=new EventHandler(DriveExplorer_FolderChanged);
		}
	}
}
