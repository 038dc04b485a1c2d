/*
 * Declares one method that returns a list of ReportData items.
 */
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public interface IGetDataList
    {
        List<ReportData> GetData();
    }
}
