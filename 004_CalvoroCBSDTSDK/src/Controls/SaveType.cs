/*
 * Four save targets, numbered 0 to 3, pair PDF or CSV output with a file or with email.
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
