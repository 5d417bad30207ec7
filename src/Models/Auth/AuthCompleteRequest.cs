namespace CYVITIX.Integration.Core.Models.Auth;

/// <summary>OAuth / token callback payload from the auth site.</summary>
public sealed class AuthCompleteRequest
{
    public required string TenantCode { get; init; }

    public required string IntegrationCode { get; init; }

    /// <summary>
    /// None of the credential fields below is required; which ones arrive depends on the connection
    /// being completed.
    /// </summary>
    public string? Code { get; init; }

    public string? State { get; init; }

    public string? ApiKey { get; init; }

    public string? InstanceUrl { get; init; }

    /// <summary>
    /// This is a customer-supplied destination. OutboundUrlPolicy.ValidateWebhookUrl is the check
    /// for such URLs.
    /// </summary>
    public string? WebhookTargetUrl { get; init; }

    /// <summary>Generic webhook signing secret entered manually.</summary>
    public string? WebhookSigningSecret { get; init; }

    public string? DisplayName { get; init; }

    /// <summary>PKCE <c>code_verifier</c> from the desktop client.</summary>
    public string? CodeVerifier { get; init; }

    /// <summary>Per-connection OAuth client id.</summary>
    public string? ClientId { get; init; }

    /// <summary>Per-connection OAuth client secret.</summary>
    public string? ClientSecret { get; init; }
}
