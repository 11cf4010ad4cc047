using System;
using System.Collections;
using System.Windows.Forms;
using SeldaVio.MEX.Utils.Win32;

namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// A tree of folders rooted at the desktop. A node's subfolders are listed when it is first
    /// expanded.
    /// </summary>
    public class DriveExplorer : UserControl
    {
        #region Private Members

        private readonly TreeView mTreeView;
        private ExplorerFolder mCurFolder;

        internal ExplorerSync mExplorerSync;
        internal bool mLoaded;

        #endregion

        public event EventHandler FolderChanged;

        public DriveExplorer()
        {
            mTreeView = new TreeView();
            mTreeView.Dock = DockStyle.Fill;
            mTreeView.HideSelection = false;
            mTreeView.BeforeExpand += new TreeViewCancelEventHandler(onTreeView_BeforeExpand);
            mTreeView.AfterSelect += new TreeViewEventHandler(onTreeView_AfterSelect);
            Controls.Add(mTreeView);

            mTreeView.Nodes.Add(createNode(ExplorerFolder.FromDesktop(IntPtr.Zero)));
            mLoaded = true;
        }

        /// <summary>
        /// The folder of the selected node. Setting it expands the tree down to that folder and
        /// selects it.
        /// </summary>
        internal ExplorerFolder CurFolder
        {
            get { return mCurFolder; }
            set
            {
                TreeNode node = findNode(value);
                if (node == null)
                    return;
                node.EnsureVisible();
                mTreeView.SelectedNode = node;
            }
        }

        #region Private Methods

        /// <summary>
        /// A node for a folder; one with subfolders gets an empty child so that it shows it can
        /// expand.
        /// </summary>
        private static TreeNode createNode(ExplorerItem pItem)
        {
            TreeNode node = new TreeNode(pItem.GetDisplayName());
            node.Tag = pItem;
            if (pItem.HasSubFolders())
                node.Nodes.Add(new TreeNode());
            return node;
        }

        /// <summary>
        /// Replaces the empty child of a node not yet expanded by the node's subfolders.
        /// </summary>
        private static void fillNode(TreeNode pNode)
        {
            if (pNode.Nodes.Count != 1 || pNode.Nodes[0].Tag != null)
                return;
            pNode.Nodes.Clear();
            foreach (ExplorerItem child in getFolder(pNode).Children(ShellItemFilter.Folders | ShellItemFilter.Hidden))
                pNode.Nodes.Add(createNode(child));
        }

        private static ExplorerFolder getFolder(TreeNode pNode)
        {
            ExplorerFolder folder = pNode.Tag as ExplorerFolder;
            if (folder == null)
                pNode.Tag = folder = ((ExplorerItem)pNode.Tag).ToShellIFolder();
            return folder;
        }

        /// <summary>
        /// Walks down from the root along the folder's ancestors, filling nodes on the way; null
        /// when the folder is not in the tree.
        /// </summary>
        private TreeNode findNode(ExplorerFolder pFolder)
        {
            ArrayList path = new ArrayList();
            for (ExplorerItem item = pFolder; !item.IsDesktopFolder(); item = item.GetParentShellFolder())
                path.Insert(0, item.GetParsingName());

            TreeNode node = mTreeView.Nodes[0];
            foreach (string parsingName in path)
            {
                fillNode(node);
                TreeNode found = null;
                foreach (TreeNode child in node.Nodes)
                {
                    if (((ExplorerItem)child.Tag).GetParsingName() == parsingName)
                    {
                        found = child;
                        break;
                    }
                }
                if (found == null)
                    return null;
                node = found;
            }
            return node;
        }

        private void onTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            fillNode(e.Node);
        }

        private void onTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            mCurFolder = getFolder(e.Node);
            if (FolderChanged != null)
                FolderChanged(this, EventArgs.Empty);
        }

        #endregion
    }
}
