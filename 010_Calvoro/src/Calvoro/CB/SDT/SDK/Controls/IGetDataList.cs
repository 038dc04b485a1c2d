using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Returns the rows as a list of ReportData.
    /// </summary>
    public interface IGetDataList
    {
        /// <summary>
        /// Returns the Battery Data
        /// </summary>
        /// <returns>
        /// List of battery data
        /// </returns>
        List<ReportData> GetData();
    }
}
