/*
 * Enumerates an ExplorerItemCollection by position, reading the collection's Count and indexer
 * live, so it sees the collection's current contents rather than a copy.
 */
using System.Collections;

namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// Walks an ExplorerItemCollection by index.
    /// </summary>
    internal class ExplorerItemsEnumerator : IEnumerator
    {
        private readonly ExplorerItemCollection mCollection;
        /// <summary>
        /// Starts one before the first item, so the first MoveNext lands on index 0.
        /// </summary>
        private int mIndex = -1;

        public ExplorerItemsEnumerator(ExplorerItemCollection pCollection)
        {
            mCollection = pCollection;
        }

        public object Current
        {
            get { return mCollection[mIndex]; }
        }

        public bool MoveNext()
        {
            // Advances before comparing, so an empty collection returns false on the first call.
            return ++mIndex < mCollection.Count;
        }

        public void Reset()
        {
            mIndex = -1;
        }
    }
}
