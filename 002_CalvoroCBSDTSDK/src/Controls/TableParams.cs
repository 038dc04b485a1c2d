namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Specifies the start row and ending row of the table.
    /// </summary>
    public struct TableParams
    {
        /// <summary>
        /// Column index of the cell in the table layout.
        /// </summary>
        public int ColumnPosition;
        public int RowPosition;
        public int RowSpan;
        public int ColumnSpan;
        public int Width;
        public TableParams(int column,int row,int columnSpan,int rowSpan)
        {
            RowPosition = row;
            ColumnPosition = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            // Width starts at 0; no constructor argument sets it.
            Width = 0;
        }
    }
}
