/*
 * Tests the drive tree against a temporary folder. They check that setting a folder selects its
 * node and raises one change event, that expanding a node lists only subfolders, and how
 * ExplorerSync links, unlinks and re-pairs a tree with a file list. Each test builds its own form
 * with both panes on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SeldaVio.MEX.Explorer;
using Xunit;

namespace SeldaVio.MEX.Tests
{
    public class DriveExplorerTests : IDisposable
    {
        private readonly TempFolder mTemp = new TempFolder();
        private readonly Form mForm = new Form();
        private readonly FileExplorer mFileExplorer = new FileExplorer();
        private readonly DriveExplorer mDriveExplorer = new DriveExplorer();
        /// <summary>
        /// The tree is the DriveExplorer's first child control; the tests drive it directly.
        /// </summary>
        private readonly TreeView mTreeView;

        public DriveExplorerTests()
        {
            mForm.Controls.Add(mFileExplorer);
            mForm.Controls.Add(mDriveExplorer);
            // Showing the form creates the handles, which the tree needs before it loads its
            // nodes.
            mForm.Show();
            mTreeView = (TreeView)mDriveExplorer.Controls[0];
        }

        public void Dispose()
        {
            mForm.Dispose();
            // The form is disposed first so no pane still points into the temporary folder when it
            // is deleted.
            mTemp.Dispose();
        }

        private string selectedPath()
        {
            // Each tree node carries its ExplorerItem in Tag.
            return ((ExplorerItem)mTreeView.SelectedNode.Tag).GetFullPath();
        }

        [Fact]
        public void SettingTheFolderSelectsItAndExpandingListsSubfoldersOnly()
        {
            Assert.True(mDriveExplorer.mLoaded);
            Assert.Equal("Desktop", mTreeView.Nodes[0].Text);
            int changes = 0;
            mDriveExplorer.FolderChanged += delegate { changes++; };

            mDriveExplorer.CurFolder = mTemp.Open();
            Assert.Equal(mTemp.Path, selectedPath());
            Assert.Equal(mTemp.Path, mDriveExplorer.CurFolder.GetFullPath());
            // Setting the same folder again must not raise FolderChanged, so the count stays at 1.
            mDriveExplorer.CurFolder = mTemp.Open();
            Assert.Equal(1, changes);

            TreeNode node = mTreeView.SelectedNode;
            node.Expand();
            // The folder also holds .hidden and a.txt, yet only sub appears, because the tree
            // lists folders only.
            TreeNode sub = node.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("sub", sub.Text);
            // sub holds just inner, so sub shows one child node; inner has no subfolders, so it
            // stays empty after sub is expanded.
            Assert.Single(sub.Nodes);
            sub.Expand();
            Assert.Empty(sub.Nodes[0].Nodes);
        }

        [Fact]
        public void LinkedPanesFollowEachOtherUntilUnlinked()
        {
            ExplorerSync.Sync(mFileExplorer, mDriveExplorer);
            mFileExplorer.CurFolder = mTemp.Open();
            Assert.Equal(mTemp.Path, selectedPath());

            mTreeView.SelectedNode.Expand();
            // Selecting a tree node while linked moves the file list to that folder.
            mTreeView.SelectedNode = mTreeView.SelectedNode.Nodes[0];
            Assert.Equal(Path.Combine(mTemp.Path, "sub"), mFileExplorer.CurFolder.GetFullPath());

            // Passing null unlinks the list, so neither pane follows the other afterwards.
            ExplorerSync.Sync(mFileExplorer, null);
            mTreeView.SelectedNode = mTreeView.SelectedNode.Parent;
            Assert.Equal(Path.Combine(mTemp.Path, "sub"), mFileExplorer.CurFolder.GetFullPath());
            mFileExplorer.CurFolder = mTemp.Open("sub/inner");
            Assert.Equal(mTemp.Path, selectedPath());
        }

        [Fact]
        public void LinkingTakesNoFolderFromAnUnloadedTreeAndDropsBothOldPairings()
        {
            mFileExplorer.CurFolder = mTemp.Open();
            // Marks the tree as not loaded, so linking must keep the list's folder instead of
            // taking one from the tree.
            mDriveExplorer.mLoaded = false;
            ExplorerSync.Sync(mFileExplorer, mDriveExplorer);
            Assert.Equal(mTemp.Path, mFileExplorer.CurFolder.GetFullPath());
            mDriveExplorer.mLoaded = true;

            FileExplorer otherFiles = new FileExplorer();
            DriveExplorer otherDrives = new DriveExplorer();
            mForm.Controls.Add(otherFiles);
            mForm.Controls.Add(otherDrives);
            otherFiles.CurFolder = mTemp.Open("sub");
            otherDrives.CurFolder = mTemp.Open("sub");
            ExplorerSync.Sync(otherFiles, otherDrives);

            // Each explorer leaves its old partner: the tree now drives this file list alone.
            ExplorerSync.Sync(mFileExplorer, otherDrives);
            otherDrives.CurFolder = mTemp.Open("sub/inner");
            Assert.Equal(Path.Combine(mTemp.Path, "sub", "inner"), mFileExplorer.CurFolder.GetFullPath());
            // otherFiles stays at sub because its pairing with otherDrives was dropped.
            Assert.Equal(Path.Combine(mTemp.Path, "sub"), otherFiles.CurFolder.GetFullPath());
        }
    }
}
