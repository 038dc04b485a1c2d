/*
 * Value type holding one challenge response string.
 */
namespace RemoteAcceessCommunication
{
    public struct JSONChallengeResponse
    {
        public string challengeResponse { get; set; }
    }
}
