/*
 * Tests FileExplorer through its inner ListView on a shown form opened at a temporary folder. They
 * check the columns and the ".." row, opening folders and returning through "..", in-place
 * renaming and its refusal, pick-up of files created from outside, and the Items and SelectedItems
 * helpers. ListView events are raised by calling its protected handlers, so the explorer reacts as
 * it does to real input.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SeldaVio.MEX.Explorer;
using Xunit;

namespace SeldaVio.MEX.Tests
{
    public class FileExplorerTests : IDisposable
    {
        private readonly TempFolder mTemp = new TempFolder();
        private readonly Form mForm = new Form();
        private readonly FileExplorer mExplorer = new FileExplorer();
        private readonly ListView mListView;
        private int mFolderChanges;

        public FileExplorerTests()
        {
            mForm.Controls.Add(mExplorer);
            mForm.Show();
            // The ListView is the explorer's first child control.
            mListView = (ListView)mExplorer.Controls[0];
            mExplorer.FolderChanged += delegate { mFolderChanges++; };
            // Opening the folder here already raises one FolderChanged, so tests that count
            // changes reset the counter first.
            mExplorer.CurFolder = mTemp.Open();
        }

        public void Dispose()
        {
            mForm.Dispose();
            mTemp.Dispose();
        }

        /// <summary>
        /// Raises a ListView event the way the control itself does.
        /// </summary>
        private void raise(string method, EventArgs e)
        {
            // The protected On... methods are called by reflection so that the explorer's own
            // event handlers run.
            typeof(ListView).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mListView, new object[] { e });
        }

        private void activate(string name)
        {
            // Clearing the selection first makes sure only the named item is activated.
            mExplorer.Items.ClearSelected();
            mExplorer.Items.FindByName(name).ListViewItem.Selected = true;
            raise("OnItemActivate", EventArgs.Empty);
        }

        private string[] texts(ExplorerItemCollection items)
        {
            return items.Cast<ExplorerItem>().Select(i => i.ListViewItem.Text).ToArray();
        }

        [Fact]
        public void ListsTheFolderHeadedByTheFolderUpRow()
        {
            Assert.Equal(new[] { "Name", "Size", "Type", "Modified", "Attributes" }, mListView.Columns.Cast<ColumnHeader>().Select(c => c.Text));
            // The ".." row always comes first, followed by the folder's entries.
            Assert.Equal(new[] { "..", ".hidden", "a.txt", "sub" }, texts(mExplorer.Items));
            Assert.True(mExplorer.Items[0].IsFolderUp());
            ListViewItem file = mExplorer.Items.FindByName("a.txt").ListViewItem;
            Assert.Equal(new[] { "a.txt", "5", "TXT File" }, file.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(3).Select(s => s.Text));
        }

        [Fact]
        public void OpensAFolderAndComesBackByTheFolderUpRow()
        {
            mFolderChanges = 0;
            // Activating a file leaves the current folder unchanged.
            activate("a.txt");
            Assert.Equal(mTemp.Path, mExplorer.CurFolder.GetFullPath());
            activate("sub");
            Assert.Equal(Path.Combine(mTemp.Path, "sub"), mExplorer.CurFolder.GetFullPath());
            Assert.Equal(new[] { "..", "inner" }, texts(mExplorer.Items));
            activate("..");
            Assert.Equal(mTemp.Path, mExplorer.CurFolder.GetFullPath());
            mExplorer.CurFolder = mTemp.Open();
            // Two changes are counted, into sub and back; setting the same folder again adds none.
            Assert.Equal(2, mFolderChanges);
        }

        [Fact]
        public void RenamesInPlaceAndKeepsTheNameWhenTheRenameFails()
        {
            mExplorer.Items[0].ListViewItem.Selected = true;
            // With ".." selected, label editing is turned off, and an edit that starts anyway is
            // cancelled.
            Assert.False(mListView.LabelEdit);
            LabelEditEventArgs folderUp = new LabelEditEventArgs(0);
            raise("OnBeforeLabelEdit", folderUp);
            Assert.True(folderUp.CancelEdit);

            int index = mExplorer.Items.FindByName("a.txt").ListViewItem.Index;
            LabelEditEventArgs taken = new LabelEditEventArgs(index, "sub");
            // Renaming a.txt to the existing name "sub" fails, so the edit is cancelled and a.txt
            // stays on disk.
            raise("OnAfterLabelEdit", taken);
            Assert.True(taken.CancelEdit);
            Assert.True(File.Exists(Path.Combine(mTemp.Path, "a.txt")));

            mExplorer.Items[index].ListViewItem.Selected = true;
            // Selecting a real file turns label editing back on.
            Assert.True(mListView.LabelEdit);
            LabelEditEventArgs before = new LabelEditEventArgs(index);
            raise("OnBeforeLabelEdit", before);
            Assert.False(before.CancelEdit);
            LabelEditEventArgs renamed = new LabelEditEventArgs(index, "b.txt");
            raise("OnAfterLabelEdit", renamed);
            Assert.False(renamed.CancelEdit);
            Assert.False(File.Exists(Path.Combine(mTemp.Path, "a.txt")));
            // The rename moves the file with its content intact.
            Assert.Equal("12345", File.ReadAllText(Path.Combine(mTemp.Path, "b.txt")));
        }

        [Fact]
        public void ShowsAFileCreatedByAnotherProgram()
        {
            File.WriteAllText(Path.Combine(mTemp.Path, "new.txt"), "");
            // The file is written behind the explorer's back; PumpUntil must see it appear in the
            // list.
            Assert.True(TempFolder.PumpUntil(() => mExplorer.Items.FindByName("new.txt") != null));
        }

        [Fact]
        public void ItemsAndSelectedItemsServeCallers()
        {
            // FindByName matches case-sensitively, so "A.TXT" finds nothing.
            Assert.Null(mExplorer.Items.FindByName("A.TXT"));
            Assert.Equal(0, mExplorer.SelectedItems.Count);
            mExplorer.Items.SelectAll();
            // SelectAll also selects the ".." row, so both lists match in full.
            Assert.Equal(texts(mExplorer.Items), texts(mExplorer.SelectedItems));
            Assert.Equal("sub", mExplorer.SelectedItems.FindByName("sub").GetDisplayName());
            mExplorer.SelectedItems.ClearSelected();
            Assert.Empty(texts(mExplorer.SelectedItems));
            Assert.Null(mExplorer.SelectedItems.FindByName("sub"));
        }
    }
}
