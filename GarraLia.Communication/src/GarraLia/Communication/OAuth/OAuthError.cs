using System.Runtime.Serialization;

namespace GarraLia.Communication.OAuth
{
    public enum OAuthError
    {
        // ReSharper disable once UnusedMember.Global
        Unknown = 0,
        /// <summary>
        /// EnumMember gives each value its wire name when the enum is serialized.
        /// </summary>
        [EnumMember(Value = "invalid_request")]
        // ReSharper disable once UnusedMember.Global
        InvalidRequest,
        [EnumMember(Value = "invalid_client")]
        InvalidClient,
        [EnumMember(Value = "invalid_grant")]
        InvalidGrant,
        [EnumMember(Value = "unauthorized_client")]
        // ReSharper disable once UnusedMember.Global
        UnauthorizedClient,
        [EnumMember(Value = "unsupported_grant_type")]
        // ReSharper disable once UnusedMember.Global
        UnsupportedGrantType,
        [EnumMember(Value = "invalid_scope")]
        // ReSharper disable once UnusedMember.Global
        InvalidScope,
        [EnumMember(Value = "invalid_token")]
        // ReSharper disable once UnusedMember.Global
        InvalidToken,
        [EnumMember(Value = "access_denied")]
        // ReSharper disable once UnusedMember.Global
        AccessDenied
    }
}
