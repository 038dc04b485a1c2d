namespace Calvoro.CBIB.Public.Enums
{
    /// <summary>
    /// The response code of a &lt;Prog resp="status"/&gt; answer (see README, IB line protocol).
    /// </summary>
    internal enum ProgStatusCode
    {
        Ok = 0,
        VerifyFailed = 1,
        Refused = 2,
        OutOfSequence = 3
    }
}
