using System.Collections.Generic;
using GlobalCommunication;

namespace PribeVel
{
    /// <summary>
    /// An address on the IB box (frame, device register or service-data range) that can show
    /// itself as the text a parameter name may also be given in.
    /// </summary>
    internal interface IDataIndex
    {
        string RepresentAsString();
    }

    /// <summary>
    /// One protocol spoken through the IB box (Openbus, ExtendedOpenbus, Service): it sends the
    /// requests and parses the lines that answer them.
    /// </summary>
    internal interface IDataProtocol
    {
        /// <summary>
        /// Parses a data line into resultData under the subscribed names.
        /// </summary>
        HandleDataResult HandleData(string data, ref Dictionary<string, ulong> resultData);

        /// <summary>
        /// Parses a status line; null when the line is not one of this protocol's answers.
        /// </summary>
        ResponseType HandleResponse(string data);

        void RestoreSubscribtion();

        void UnsubscribeAll();
    }

    internal enum HandleDataResult
    {
        NotParsed,
        Parsed,
        ParsedDataReady
    }

    internal enum RequestDataResult
    {
        Done,
        InProgress,
        WaitForRequest
    }

    internal enum OpenbusState
    {
        NoMatch,
        WrongMatch,
        AllMatch
    }

    /// <summary>
    /// The Openbus frames, in the order of Frames.FrameNames.
    /// </summary>
    internal enum Frame
    {
        HB,
        ACP,
        DATA,
        SERVICE,
        RES1,
        RES2,
        RES3,
        RES4,
        VSTATUS
    }

    internal delegate void HandleDataFromIB(Dictionary<string, ulong> data);

    internal delegate void HandleResponseFromIB(ResponseType response);

    internal delegate void HandleResumeSubscribtionPhysical();
}
