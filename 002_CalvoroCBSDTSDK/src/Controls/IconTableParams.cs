namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Specifies the start row and ending row of the table with an image path
    /// </summary>
    public struct IconTableParams
    {
        /// <summary>
        /// Column and row are cells of the outer table panel where AddIcons places the image.
        /// </summary>
        public int ColumnPosition;
        public int RowPosition;
        /// <summary>
        /// RowSpan is passed to SetRowSpan; ColumnSpan is not read by AddIcons.
        /// </summary>
        public int RowSpan;
        public int ColumnSpan;
        public int Width;
        public string IconName;
        public IconTableParams(int column, int row, int columnSpan, int rowSpan, string iconName)
        {
            RowPosition = row;
            ColumnPosition = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            Width = 0;
            // Joined directly after IconPath to form the file path.
            IconName = iconName;
        }
    }
}
