/*
 * Watches one folder on disk and turns bursts of file and folder changes into a single
 * FolderContentsChanged event. Changes by name, attributes, size, write time or creation time,
 * including deletes, creates and renames, all go through raiseChangedEvent. The first change
 * starts a one-second Windows Forms timer, and its Tick raises the event once. SetFolderToWatch
 * retargets the watcher and can be called again on each navigation.
 */
using System.IO;
using System.Windows.Forms;

namespace SeldaVio.MEX.Explorer
{
    internal class FolderChangeWatcher
    {
        private readonly FileSystemWatcher mFsw;
        private readonly Timer mTimerRefresh;

        public event System.EventHandler FolderContentsChanged;

        public FolderChangeWatcher(System.ComponentModel.ISynchronizeInvoke pSynchronizingObject)
        {
            mFsw = new FileSystemWatcher();
            mFsw.EnableRaisingEvents = false;
            // Watcher events are marshalled onto the synchronizing object's thread, so the Windows
            // Forms timer is started on the thread that owns it.
            mFsw.SynchronizingObject = pSynchronizingObject;
            mFsw.InternalBufferSize = 512;
            mFsw.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime);
            mFsw.Deleted += new FileSystemEventHandler(onFsw_Changed);
            mFsw.Renamed += new RenamedEventHandler(onFsw_Renamed);
            mFsw.Changed += new FileSystemEventHandler(onFsw_Changed);
            mFsw.Created += new FileSystemEventHandler(onFsw_Changed);

            mTimerRefresh = new Timer();
            mTimerRefresh.Enabled = false;
            mTimerRefresh.Interval = 1000;
            mTimerRefresh.Tick += new System.EventHandler(onTimerRefresh_Tick);
        }

        public void SetFolderToWatch(ExplorerFolder pFolder)
        {
            // Watching is turned off first, so the previous folder stops reporting even when the
            // new one is null, has no path or is a browsable file.
            mFsw.EnableRaisingEvents = false;
            if (pFolder == null)
                return;

            string path = pFolder.GetFullPath();
            if (path == string.Empty || pFolder.IsBrowsableFile())
                return;

            // Setting Path to a folder that does not exist throws; the catch then leaves watching
            // off.
            try
            {
                mFsw.Path = path;
                mFsw.EnableRaisingEvents = true;
            }
            catch
            {
            }
        }

        private void onTimerRefresh_Tick(object sender, System.EventArgs e)
        {
            // Stopping before raising means a change that comes in after this Tick opens a new
            // one-second window.
            mTimerRefresh.Stop();
            if (FolderContentsChanged != null)
                FolderContentsChanged(this, System.EventArgs.Empty);
        }

        private void onFsw_Changed(object sender, FileSystemEventArgs e)
        {
            raiseChangedEvent();
        }

        private void onFsw_Renamed(object sender, RenamedEventArgs e)
        {
            raiseChangedEvent();
        }

        private void raiseChangedEvent()
        {
            // While the timer runs, further changes are ignored. For example, ten files copied
            // within one second give one FolderContentsChanged, one second after the first change.
            if (mTimerRefresh.Enabled)
                return; // Timer still delaying refresh request
            mTimerRefresh.Start();
        }
    }
}
