/*
 * Gives two severity levels, Error and Warn, under the exception name.
 */
namespace Calvoro.CB.Exceptions
{
    public enum ExceptionSeverity
    {
        /// <summary>
        /// Error is first, so it is 0 and the default of an unset value.
        /// </summary>
        Error,
        Warn
    }
}
