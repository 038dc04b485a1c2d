/*
 * Declares a contract with one member, Clear, taking no arguments.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IClearable
    {
        void Clear();
    }
}
