namespace GlobalCommunication
{
    /// <summary>
    /// What a link reports when its state changes. Two infos are equal when all their values are.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionStatus Status { get; set; }
        public string Port { get; set; }
        public string Version { get; set; }
        public string Type { get; set; }
        public RemoteAccessInfo RemoteAccessInfo { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ConnectionInfo other && Status == other.Status && Port == other.Port &&
                Version == other.Version && Type == other.Type && Equals(RemoteAccessInfo, other.RemoteAccessInfo);
        }

        public override int GetHashCode()
        {
            return ((int)Status * 397) ^ (Port?.GetHashCode() ?? 0) ^ (Version?.GetHashCode() ?? 0);
        }
    }

    /// <summary>
    /// The access code that the cloud relay issued for a remote access session.
    /// </summary>
    public class RemoteAccessInfo
    {
        public string AccessCode { get; set; }
    }

    /// <summary>
    /// A serial port found by a link's scan. A struct: an unset port has Port == null.
    /// </summary>
    public struct PortInfo
    {
        public string Port { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Base of the answers a link hands to ResponseReady.
    /// </summary>
    public class ResponseType
    {
        public string Parameter { get; set; }
    }
}
