using System;
using System.Collections;
using System.Windows.Forms;
using SeldaVio.MEX.Utils;

namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// A list of the current folder's children, with a ".." row to its parent, renaming in place
    /// and a refresh when the folder changes on disk.
    /// </summary>
    public class FileExplorer : UserControl
    {
        #region Private Members

        private readonly ListView mListView;
        private readonly Columns mColumns = new Columns();
        private readonly ExplorerFilter mExplorerFilter = new ExplorerFilter();
        private readonly SystemIconManager mSystemIconManager = new SystemIconManager();
        private readonly FolderChangeWatcher mFolderChangeWatcher;
        private const string mDateFormatString = "g";

        private ExplorerFolder mCurFolder;

        internal ExplorerSync mExplorerSync;
        internal bool mIsHandleCreated;

        #endregion

        public event EventHandler FolderChanged;

        public FileExplorer()
        {
            mListView = new ListView();
            mListView.Dock = DockStyle.Fill;
            mListView.View = View.Details;
            mListView.FullRowSelect = true;
            mListView.HideSelection = false;
            mListView.LabelEdit = true;
            mListView.Columns.Add("Name", 200);
            foreach (Column column in mColumns.All)
                if (column.Visible)
                    mListView.Columns.Add(column.Text, column.Width);
            mListView.ItemActivate += new EventHandler(onListView_ItemActivate);
            mListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(onListView_ItemSelectionChanged);
            mListView.BeforeLabelEdit += new LabelEditEventHandler(onListView_BeforeLabelEdit);
            mListView.AfterLabelEdit += new LabelEditEventHandler(onListView_AfterLabelEdit);
            mListView.HandleCreated += new EventHandler(onListView_HandleCreated);
            Controls.Add(mListView);

            mFolderChangeWatcher = new FolderChangeWatcher(this);
            mFolderChangeWatcher.FolderContentsChanged += new EventHandler(onFolderContentsChanged);
        }

        #region Properties

        /// <summary>
        /// All items of the list, the ".." row included.
        /// </summary>
        public ExplorerItemCollection Items
        {
            get { return new ExplorerItemCollection(this, false); }
        }

        public ExplorerItemCollection SelectedItems
        {
            get { return new ExplorerItemCollection(this, true); }
        }

        /// <summary>
        /// The folder shown. Setting the folder already shown does nothing; any other lists it
        /// and raises FolderChanged.
        /// </summary>
        internal ExplorerFolder CurFolder
        {
            get { return mCurFolder; }
            set
            {
                if (mCurFolder != null && mCurFolder.GetParsingName() == value.GetParsingName())
                    return;
                mCurFolder = value;
                populate();
                mFolderChangeWatcher.SetFolderToWatch(mCurFolder);
                if (FolderChanged != null)
                    FolderChanged(this, EventArgs.Empty);
            }
        }

        internal ListView.ListViewItemCollection ListViewItems
        {
            get { return mListView.Items; }
        }

        internal ListView.SelectedListViewItemCollection ListViewSelectedItems
        {
            get { return mListView.SelectedItems; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Lists the current folder's children afresh, headed by the ".." row where the folder
        /// has a parent to go to.
        /// </summary>
        private void populate()
        {
            using (new CWaitCursor(this))
            {
                PopulatorData data = new PopulatorData();
                data.Columns = mColumns;
                data.DateFormatString = mDateFormatString;
                data.ExplorerFilter = mExplorerFilter;
                data.FileExplorer = this;
                data.ParentFolder = mCurFolder;
                data.View = mListView.View;
                data.Items = new ArrayList();
                try
                {
                    if (data.ParentFolder.IsRelative())
                        data.Items.Add(new ExplorerItem(data.ParentFolder).ToFolderUpListViewItem());
                    foreach (ExplorerItem item in data.ParentFolder.Children(data.ExplorerFilter.ItemFilter))
                    {
                        if (data.View == View.Details)
                            data.Items.Add(item.ToListViewItem(data.Columns, data.DateFormatString, mSystemIconManager));
                        else
                            data.Items.Add(item.ToListViewItem(mSystemIconManager));
                    }
                }
                catch (Exception e)
                {
                    data.LastError = e;
                }

                mListView.BeginUpdate();
                mListView.Items.Clear();
                mListView.Items.AddRange((ListViewItem[])data.Items.ToArray(typeof(ListViewItem)));
                mListView.EndUpdate();
            }
        }

        private void onListView_HandleCreated(object sender, EventArgs e)
        {
            ShellTools.SetListViewImageLists(mListView);
            mIsHandleCreated = true;
        }

        private void onFolderContentsChanged(object sender, EventArgs e)
        {
            populate();
        }

        /// <summary>
        /// Opens the activated folder, or the parent for the ".." row; a file opens nothing.
        /// </summary>
        private void onListView_ItemActivate(object sender, EventArgs e)
        {
            if (mListView.SelectedItems.Count == 0)
                return;
            ExplorerItem item = ExplorerItem.FromListViewItem(mListView.SelectedItems[0]);
            if (item.IsFolderUp())
                CurFolder = item.GetParentShellFolder();
            else if (item.IsFolder())
                CurFolder = item.ToShellIFolder();
        }

        /// <summary>
        /// A click on a selected row that cannot be renamed starts no edit at all: Mono's list
        /// fails when an edit begun by the mouse is cancelled in BeforeLabelEdit.
        /// </summary>
        private void onListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
                mListView.LabelEdit = ExplorerItem.FromListViewItem(e.Item).CanRename();
        }

        private void onListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (!ExplorerItem.FromListViewItem(mListView.Items[e.Item]).CanRename())
                e.CancelEdit = true;
        }

        /// <summary>
        /// Renames the entry; a rename the shell refuses keeps the old name.
        /// </summary>
        private void onListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.Label == null)
                return;
            if (!ExplorerItem.FromListViewItem(mListView.Items[e.Item]).Rename(e.Label))
                e.CancelEdit = true;
        }

        #endregion
    }
}
