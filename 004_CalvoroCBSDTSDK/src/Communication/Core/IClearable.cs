/*
 * Declares one parameterless Clear method, so callers can clear any implementing object through
 * this interface alone.
 */
namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IClearable
    {
        void Clear();
    }
}
