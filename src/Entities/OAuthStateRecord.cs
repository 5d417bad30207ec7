/*
 * Holds a pending OAuth authorization under its state value: the tenant and integration codes,
 * client channel, code challenge or server code verifier, redirect URI, display name and expiry.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class OAuthStateRecord
{
    public Guid Id { get; set; }

    [MaxLength(128)]
    public string State { get; set; } = string.Empty;

    [MaxLength(64)]
    public string TenantCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string IntegrationCode { get; set; } = string.Empty;

    public ClientChannel ClientChannel { get; set; }

    [MaxLength(128)]
    public string? CodeChallenge { get; set; }

    [MaxLength(128)]
    public string? ServerCodeVerifier { get; set; }

    [MaxLength(1024)]
    public string RedirectUri { get; set; } = string.Empty;

    [MaxLength(256)]
    public string? DisplayName { get; set; }

    /// <summary>
    /// ExpiresAt has no default, so it holds the default DateTimeOffset value unless set.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}
