/*
 * Four save targets: PDF or CSV format, each as file or email.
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
