/*
 * Fields deserialized from the data element of a ChallengeData message. Under default options the
 * JSON keys must match these lowercase names exactly.
 */
namespace RemoteAcceessCommunication
{
    internal class ChallengeData
    {
        public ChallengeData(string challenge, bool isAsymmetric, string sw)
        {
            this.challenge = challenge;
            this.isAsymmetric = isAsymmetric;
            this.sw = sw;
        }

        public string challenge { get; set; }

        public bool isAsymmetric { get; set; }

        public string sw { get; set; }
    }
}
