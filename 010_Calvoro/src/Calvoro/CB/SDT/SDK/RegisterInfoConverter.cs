/*
 * Turns each request item of a report request into a RegisterDescription built from its request's
 * nid, nad and parameter, a name prefix taken from its output rows, and the item itself, keeping
 * the request order.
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
            List<RegisterDescription> registerDescriptions = new List<RegisterDescription>();

            foreach (RequestItem item in reportRequest.requestItems)
            {
                // Row titles are joined with ", ", so rows titled A and B give "A, B"; with no
                // rows the prefix is empty.
                string namePrefix = string.Join(", ", item.output.rows.Select(row => row.title));
                RegisterDescription rd = new RegisterDescription(item.request.nid, item.request.nad, item.request.parameter, namePrefix, item);
                registerDescriptions.Add(rd);
            }

            return registerDescriptions;
        }
    }
}
