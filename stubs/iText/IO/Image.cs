// Stand-in for iText 9 iText.IO.Image (see stubs/iText/iText.csproj): image bytes (PNG, JPEG, BMP) for PDFsharp.
namespace iText.IO.Image
{
    public class ImageData
    {
        internal readonly byte[] Bytes;

        internal ImageData(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(byte[] bytes) => new ImageData(bytes);
    }
}
