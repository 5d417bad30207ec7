using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Models.Auth;

/// <summary>Request from the desktop client to begin an integration connection.</summary>
public sealed class AuthStartRequest
{
    public required string TenantCode { get; init; }

    public required string IntegrationCode { get; init; }

    public required ClientChannel ClientChannel { get; init; }

    public required string RedirectUri { get; init; }

    /// <summary>Optional display name for the connection.</summary>
    public string? DisplayName { get; init; }

    /// <summary>PKCE S256 challenge from the desktop client (RFC 7636).</summary>
    public string? CodeChallenge { get; init; }
}
