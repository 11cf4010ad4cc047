/*
 * Plain field bag that groups a listing's folder, filter, view, columns and date format with its
 * collected Items and LastError.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace SeldaVio.MEX.Explorer
{
    class PopulatorData
    {
        public Columns Columns;
        public string DateFormatString;

        public ExplorerFilter ExplorerFilter;
        public FileExplorer FileExplorer;
        public ArrayList Items;
        public Exception LastError;
        public ExplorerFolder ParentFolder;
        public View View;
    }
}
