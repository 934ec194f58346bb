/*
 * Inbound request pairing a subscription key with console message text.
 */
namespace Valvavel.Shared.Models.Server.Player.In
{
    public sealed class SendConsoleMessageModel
    {
        public string SubscriptionKey { get; set; }
        public string Message { get; set; }
    }
}
