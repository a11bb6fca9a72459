/*
 * Plain holder for a hub name plus primary and secondary connection strings.
 */
namespace Torrino.Shared.Configuration
{
    public class WebSocketConnection
    {
        public string HubName { get; set; }
        public string PrimaryConnection { get; set; }
        public string SecondaryConnection { get; set; }
    }
}
