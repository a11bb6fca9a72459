namespace Torrino.Shared.Web
{
    /// <summary>
    /// Envelope of a message on the local WebSocket channel.
    /// </summary>
    public class Payload
    {
        public PayloadType Id { get; set; }
        public object Value { get; set; }
    }
}
