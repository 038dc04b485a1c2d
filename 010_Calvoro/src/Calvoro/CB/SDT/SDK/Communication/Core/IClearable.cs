/*
 * Contract for objects whose contents can be reset by Clear.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IClearable
    {
        void Clear();
    }
}
