/*
 * Checks ExplorerFolder against a temporary folder: parsing a path, listing children with their
 * names, kinds, paths and list-view columns, filtering to folders, the exceptions thrown for bad
 * names, and resolving special folders.
 */
using System;
using System.IO;
using System.Linq;
using SeldaVio.MEX.Explorer;
using SeldaVio.MEX.Utils.Win32;
using Xunit;

namespace SeldaVio.MEX.Tests
{
    public class ExplorerFolderTests : IDisposable
    {
        private readonly TempFolder mTemp = new TempFolder();

        public void Dispose()
        {
            mTemp.Dispose();
        }

        [Fact]
        public void ParsedFolderListsItsChildrenWithTheirColumns()
        {
            ExplorerFolder folder = mTemp.Open();
            Assert.Equal(mTemp.Path, folder.GetFullPath());

            ExplorerItem[] children = folder.Children();
            // The names are sorted ordinally because the listing order is not fixed; the hidden
            // entry is included.
            Assert.Equal(new[] { ".hidden", "a.txt", "sub" }, children.Select(c => c.GetDisplayName()).OrderBy(n => n, StringComparer.Ordinal));

            ExplorerItem file = children.Single(c => c.GetDisplayName() == "a.txt");
            Assert.True(file.IsFile());
            Assert.False(file.IsFolder());
            Assert.Equal(Path.Combine(mTemp.Path, "a.txt"), file.GetFullPath());
            // The "yyyy" date format lets the Modified cell be compared with the current year,
            // since the file was just created. The size "5" is the five bytes of its content.
            string[] cells = file.ToListViewItem(new Columns(), "yyyy", null).SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
            Assert.Equal(new[] { "a.txt", "5", "TXT File", DateTime.Now.ToString("yyyy"), "----" }, cells);

            ExplorerItem sub = children.Single(c => c.GetDisplayName() == "sub");
            Assert.True(sub.IsFolder());
            Assert.False(sub.IsFile());
            Assert.Equal("File folder", sub.GetFileType());
            // Folders have an empty size cell.
            Assert.Equal("", sub.GetSizeString());
            Assert.Equal(new[] { "inner" }, sub.ToShellIFolder().Children().Select(c => c.GetDisplayName()));

            // The Folders filter leaves only sub.
            Assert.Equal(new[] { "sub" }, folder.Children(ShellItemFilter.Folders).Select(c => c.GetDisplayName()));
        }

        [Fact]
        public void ParsingAndSpecialFolderErrorsThrow()
        {
            Assert.Throws<ArgumentNullException>(() => ExplorerFolder.FromParsingDisplayName(IntPtr.Zero, null));
            Exception e = Assert.Throws<Exception>(() => mTemp.Open("missing"));
            // The exception message is compared exactly as written.
            Assert.Equal("FromParsingDispalyName Failed", e.Message);
            e = Assert.Throws<Exception>(() => ExplorerFolder.FromSpecialFolderName(IntPtr.Zero, "No Such Folder"));
            Assert.Equal("Matching special folder not found", e.Message);
        }

        [Fact]
        public void SpecialFoldersResolve()
        {
            ExplorerFolder desktop = ExplorerFolder.FromSpecialFolderName(IntPtr.Zero, "Desktop");
            Assert.True(desktop.IsDesktopFolder());
            // Disposing the shared desktop must leave it usable for later lookups.
            desktop.Dispose();
            ExplorerFolder documents = ExplorerFolder.FromSpecialFolder(IntPtr.Zero, SpecialFolder.MyDocuments);
            // On this host My Documents resolves to HOME; the trailing slash is trimmed because
            // GetFullPath returns the path without one.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME").TrimEnd('/'), documents.GetFullPath());
        }
    }
}
