/*
 * Declares lookup of a service instance by its Service-derived type parameter.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : Service;
    }
}
