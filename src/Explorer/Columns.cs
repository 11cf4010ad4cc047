namespace SeldaVio.MEX.Explorer
{
    /// <summary>
    /// One optional column of the file list.
    /// </summary>
    internal class Column
    {
        public readonly string Text;
        public readonly int Width;
        public bool Visible = true;

        public Column(string text, int width)
        {
            Text = text;
            Width = width;
        }
    }

    /// <summary>
    /// The columns that the file list shows after the name, in their order.
    /// </summary>
    internal class Columns
    {
        public readonly Column SizeColumn = new Column("Size", 80);
        public readonly Column FileTypeColumn = new Column("Type", 120);
        public readonly Column ModifiedDateColumn = new Column("Modified", 130);
        public readonly Column AttributsColumn = new Column("Attributes", 70);

        public Column[] All
        {
            get { return new Column[] { SizeColumn, FileTypeColumn, ModifiedDateColumn, AttributsColumn }; }
        }
    }
}
