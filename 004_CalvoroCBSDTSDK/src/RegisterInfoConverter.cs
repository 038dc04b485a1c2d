/*
 * Turns each item of a report request into a RegisterDescription that carries the item's nid, nad
 * and parameter, a title and the item itself.
 */
using Calvoro.CB.SDT.SDK.Communication.Services.BA21.Data;
using Calvoro.CB.SDT.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Calvoro.CB.SDT.SDK
{
    public static class RegisterInfoConverter
    {
        public static List<RegisterDescription> ConvertFromJsonRequest(ReportRequestItems reportRequest)
        {
            var result = new List<RegisterDescription>();
            string infoTitle;
            RegisterDescription data;
            foreach (var item in reportRequest.requestItems)
            {
                // The title joins the item's output row titles, so rows Voltage and Current give
                // "Voltage, Current"; an item with no rows gets an empty title.
                infoTitle = string.Join(", ", item.output.rows.Select(row => row.title));
                data = new RegisterDescription(item.request.nid, item.request.nad, item.request.parameter, infoTitle, item);
                result.Add(data);
            }
            return result;
        }
    }
}
