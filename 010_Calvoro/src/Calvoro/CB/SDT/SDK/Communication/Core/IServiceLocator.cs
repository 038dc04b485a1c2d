/*
 * Lookup that returns a Service instance for a requested type.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : Service;
    }
}
