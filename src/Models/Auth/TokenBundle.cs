/*
 * Holds one connection's credentials as optional init-only fields. OAuth tokens, API key, webhook
 * secret, client credentials and account details can each be absent, so readers must check which
 * are set.
 */
using System;

namespace CYVITIX.Integration.Core.Models.Auth;

/// <summary>Normalised OAuth token bundle.</summary>
public sealed class TokenBundle
{
    public string? AccessToken { get; init; }

    public string? RefreshToken { get; init; }

    public DateTimeOffset? ExpiresAt { get; init; }

    public string? ApiKey { get; init; }

    public string? WebhookSigningSecret { get; init; }

    public string? ClientId { get; init; }

    public string? ClientSecret { get; init; }

    public string? InstanceUrl { get; init; }

    public string? ExternalAccountId { get; init; }

    public string? ProviderMetadataJson { get; init; }
}
