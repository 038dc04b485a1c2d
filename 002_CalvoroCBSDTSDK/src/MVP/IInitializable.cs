/*
 * Declares a callback that hands an implementer a ServiceLocator and a DialogService.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Controls;

namespace Calvoro.CB.SDT.SDK.MVP
{
    public interface IInitializable
    {
        void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService);
    }
    
}
