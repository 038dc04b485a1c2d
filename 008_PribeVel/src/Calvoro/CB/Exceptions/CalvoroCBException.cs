/*
 * Defines an abstract exception base that stores a severity and an optional wrapped exception,
 * plus concrete communication exception types that only forward to its constructors. The wrapped
 * exception is kept in its own field rather than passed to the base constructor. ToString and
 * getMessage append its text to the exception's own when it is present.
 */
using System;

namespace Calvoro.CB.Exceptions
{
    public abstract class CalvoroCBException : ApplicationException
    {
        /// <summary>
        /// Set once by a constructor and exposed read-only through Exceptionseverity.
        /// </summary>
        private ExceptionSeverity exceptionseverity;

        /// <summary>
        /// Stays null when the two-argument constructor is used, so ToString and getMessage both
        /// test it before use.
        /// </summary>
        private Exception originalexception;

        public CalvoroCBException(string message, ExceptionSeverity type)
            : base(message)
        {
            exceptionseverity = type;
        }

        public CalvoroCBException(string message, ExceptionSeverity type, Exception e)
            : base(message)
        {
            exceptionseverity = type;
            originalexception = e;
        }

        public Exception OriginalException
        {
            get { return originalexception; }
        }

        public ExceptionSeverity Exceptionseverity
        {
            get { return exceptionseverity; }
        }

        public override string ToString()
        {
            // Appends " original exception" directly followed by the wrapped exception's own
            // ToString output, or nothing when there is none.
            return base.ToString() + ((originalexception != null)
                                          ? " original exception" + originalexception
                                          : "");
        }

        public string getMessage()
        {
            // For example, Message "Port closed" with a wrapped Message "Timeout" gives "Port
            // closed, Timeout"; with no wrapped exception the result is just "Port closed".
            return Message + ((originalexception != null) ? ", " + originalexception.Message : "");
        }
    }

    public class CommunicationException : CalvoroCBException
    {
        public CommunicationException(string message, ExceptionSeverity type) : base(message, type) { }
        public CommunicationException(string message, ExceptionSeverity type, Exception e) : base(message, type, e) {}
    }

    public class CommunicationMultipleDevicesException : CalvoroCBException
    {
        /// <summary>
        /// Holds the array reference given to the constructor; getPortNames returns that same
        /// reference and may return null if null was passed.
        /// </summary>
        private string[] portNames;

        public string[] getPortNames()
        {
            return portNames;
        }

        public CommunicationMultipleDevicesException(string message, ExceptionSeverity type, string[] ports)
            : base(message, type)
        {
            portNames = ports;
        }

        public CommunicationMultipleDevicesException(string message, ExceptionSeverity type, Exception e, string[] ports)
            : base(message, type, e)
        {            
            portNames = ports;
        }
    }

    public class CommunicationNoDevicesException : CalvoroCBException
    {
        public CommunicationNoDevicesException(string message, ExceptionSeverity type) : base(message, type) { }

        public CommunicationNoDevicesException(string message, ExceptionSeverity type, Exception e) : base(message, type, e) { }
    }

    public class CommunicationParseException : CalvoroCBException
    {
        public CommunicationParseException(string message, ExceptionSeverity type) : base(message, type) { }
        public CommunicationParseException(string message, ExceptionSeverity type, Exception e) : base(message, type, e) { }
    }

    public class CommunicationIOException : CalvoroCBException
    {
        public CommunicationIOException(string message, ExceptionSeverity type) : base(message, type) { }
        public CommunicationIOException(string message, ExceptionSeverity type, Exception e) : base(message, type, e) { }
    }

    /// <summary>
    /// Both constructors fix the severity at Warn, so callers cannot choose another level for this
    /// type.
    /// </summary>
    public class CommunicationDataTimeout : CalvoroCBException
    {
        public CommunicationDataTimeout(string message)
            : base(message, ExceptionSeverity.Warn)
        { }

        public CommunicationDataTimeout(string message, Exception e)
            : base(message, ExceptionSeverity.Warn, e)
        { }
    }
}
