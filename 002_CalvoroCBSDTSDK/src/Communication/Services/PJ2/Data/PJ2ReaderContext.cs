/*
 * Carries snapshots of the continuous and one-shot read lists, keyed by D, plus the
 * one-shot-requested flag, as an IServiceContext whose ServiceType names PJ2DataReader<U, D>.
 */
using System;
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;

namespace Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data
{
    internal class PJ2ReaderContext<U, D> : IServiceContext
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public Type ServiceType { get { return typeof(PJ2DataReader<U, D>); } }

        public Dictionary<D, PJ2IdsDescription> _continuousReadListSnapshot;
        public Dictionary<D, PJ2IdsDescription> _oneShotReadListSnapshot;
        public bool _oneShotReadRequestedSnapshot;
    }
}
