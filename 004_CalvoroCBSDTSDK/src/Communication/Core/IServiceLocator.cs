/*
 * Looks services up by type; the constraint on GetService admits only types based on Service, and
 * the compiler checks it.
 */
using Calvoro.CB.SDT.SDK.Communication.Services;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : Service;
    }
}
