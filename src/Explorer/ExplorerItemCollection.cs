namespace SeldaVio.MEX.Explorer
{
    using System.Collections;
    using System.Windows.Forms;

    /// <summary>
    /// ExplorerItemCollection - an IEnumerable collection of ExplorerItem objects
    /// </summary>
    /// <remarks>
    /// Note that users will not need to instantiate this class, it is for internal
    /// use by the FileExplorer and Selected properties
    /// </remarks>
    public class ExplorerItemCollection : IEnumerable
    {
        /// <summary>
        /// Indexer - returns an ExplorerItem for the given index
        /// </summary>
        public ExplorerItem this[int index]
        {
            get
            {
                // With Selected, the index counts positions in the selection, not in the full
                // list.
                if (Selected)
                    return (ExplorerItem)Explorer.ListViewSelectedItems[index].Tag;
                return (ExplorerItem)Explorer.ListViewItems[index].Tag;
            }
        }
        /// <summary>
        /// Count - returns the number of items in the collection
        /// </summary>
        public int Count
        {
            get
            {
                if (Selected)
                    return Explorer.ListViewSelectedItems.Count;
                return Explorer.ListViewItems.Count;
            }
        }
        #region IEnumerable Members
        /// <summary>
        /// Enumeration support
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return new ExplorerItemsEnumerator(this);
        }
        #endregion
        /// <summary>
        /// Clear any current selection
        /// </summary>
        public void ClearSelected()
        {
            // This clears the control's selection even when this collection is the full list.
            Explorer.ListViewSelectedItems.Clear();
        }
        /// <summary>
        /// Select All items
        /// </summary>
        public void SelectAll()
        {
            // In the selected view every item is already selected, so there is nothing to do.
            if (Selected)
                return;
            foreach (ListViewItem lvi in Explorer.ListViewItems)
                lvi.Selected = true;
        }
        /// <summary>
        /// Search the collection for a match on the supplied name - returns the
        /// ExplorerItem if found, null if not found.
        /// </summary>
        public ExplorerItem FindByName(string name)
        {
            // Matches list item text exactly and case-sensitively, returning the first hit. Every
            // item's Tag must hold an ExplorerItem.
            if (!Selected)
            {
                foreach (ListViewItem lvi in Explorer.ListViewItems)
                    if (lvi.Text == name)
                        return (ExplorerItem)lvi.Tag;
            }
            else
            {
                foreach (ListViewItem lvi in Explorer.ListViewSelectedItems)
                    if (lvi.Text == name)
                        return (ExplorerItem)lvi.Tag;
            }
            return null;
        }
        /// <summary>
        /// The collection holds no items itself; every member reads the control live, so results
        /// follow later changes to the list or selection.
        /// </summary>
        private FileExplorer Explorer;
        private readonly bool Selected;

        internal ExplorerItemCollection(FileExplorer Explorer_, bool Selected_)
        {
            Explorer = Explorer_;
            Selected = Selected_;
        }
    }
}
