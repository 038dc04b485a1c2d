// Stand-in for iText 9 iText.Kernel.Geom (see stubs/iText/iText.csproj): page sizes and rectangles in points,
// origin at the bottom left as in iText.
namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        protected readonly float x, y, width, height;

        public Rectangle(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float GetWidth() => width;

        public float GetHeight() => height;

        public float GetTop() => y + height;

        public float GetBottom() => y;
    }

    public class PageSize : Rectangle
    {
        public static readonly PageSize A4 = new PageSize(595, 842);

        public PageSize(float width, float height) : base(0, 0, width, height)
        {
        }

        /// <summary>The same size turned by 90 degrees (landscape for A4).</summary>
        public PageSize Rotate() => new PageSize(height, width);
    }
}
