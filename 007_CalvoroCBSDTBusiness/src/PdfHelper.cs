/*
 * Writes a BaseTabPage view to a PDF through its PrintToPDF and reports the outcome as a bool,
 * returning false instead of throwing for a null view or an IOException.
 */
using System.IO;
using System.Collections.Concurrent;
using Calvoro.CB.SDT.GUI.BaseTabPage;

namespace Calvoro.CB.SDT.Business
{
    public static class PdfHelper
    {
        public const string DefaultExtension = "pdf";
        public const string Filter = "Adobe files (*.pdf)|*.pdf";
        private const float MarginSize = 36f;

        public static bool GenerateReport(string fileName, BaseTabPage view, string userNotes)
        {
            try
            {
                if(view != null)
                {
                    view.PrintToPDF(fileName, userNotes);
                    
                    return true;
                }

                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
