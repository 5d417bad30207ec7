namespace CYVITIX.Integration.Core.Models.Auth;

/// <summary>Result returned to the desktop client after starting auth.</summary>
public sealed class AuthStartResult
{
    /// <summary>URL the client opens in the system browser.</summary>
    public required string AuthorizationUrl { get; init; }

    /// <summary>Opaque state for correlating the callback.</summary>
    public required string State { get; init; }
}
