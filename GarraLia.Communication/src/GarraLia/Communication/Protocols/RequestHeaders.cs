/*
 * Holds the names of custom HTTP request headers, each prefixed "X-", as constants.
 */
namespace GarraLia.Communication.Protocols
{
    internal static class RequestHeaders
    {
        public const string SoftVersion = "X-SoftVersion";
        public const string OldPassword = "X-OldPassword";
        public const string NewPassword = "X-NewPassword";
        public const string UtcOffset = "X-UtcOffset";
        public const string ClientId = "X-Client-Id";
    }
}
