/*
 * Four save targets pairing PDF or CSV with file or email.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public enum SaveType
    {
        PDFFile,
        CSVFile,
        PDFEmail,
        CSVEmail
    }
}
