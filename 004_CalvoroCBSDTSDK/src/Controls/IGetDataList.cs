using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Provides data list of diagnostic report to the PDF report.
    /// </summary>
    public interface IGetDataList
    {
        /// <summary>
        /// Returns the report rows this source contributes.
        /// </summary>
        List<ReportData> GetData();
    }
}
