/*
 * Holds a snapshot of a PJ2 reader's state: continuous and one-shot read lists keyed by the D
 * enum, plus the one-shot request flag.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using System;
using System.Collections.Generic;

namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    internal class PJ2ReaderContext<U, D> : IServiceContext
                                        where U : struct, IConvertible
                                        where D : struct, IConvertible
    {
        public Dictionary<D, PJ2IdsDescription> _continuousReadListSnapshot;
        public Dictionary<D, PJ2IdsDescription> _oneShotReadListSnapshot;
        public bool _oneShotReadRequestedSnapshot;
        public Type ServiceType
        {
            // Reports the service type this snapshot belongs to, the PJ2DataReader closed over the
            // same U and D.
            get { return typeof(PJ2DataReader<U, D>); }
        }
    }
}
