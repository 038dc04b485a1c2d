/*
 * The response sent after a challenge. ReceiveMessages fills it with the URL-safe authorization
 * answer and the challenge's isAsymmetric flag.
 */
namespace RemoteAcceessCommunication
{
    internal class AuthResponseData
    {
        public AuthResponseData(string authResponse, bool isAsymmetric)
        {
            this.authResponse = authResponse;
            this.isAsymmetric = isAsymmetric;
        }

        public string authResponse { get; set; }

        public bool isAsymmetric { get; set; }
    }
}
