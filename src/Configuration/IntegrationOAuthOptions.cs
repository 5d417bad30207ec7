namespace CYVITIX.Integration.Core.Configuration;

using System;
using System.Collections.Generic;

/// <summary>
/// App-level OAuth app credentials per integration provider (Salesforce, Microsoft, …), bound from configuration.
/// </summary>
public sealed class IntegrationOAuthOptions
{
    /// <summary>
    /// Configuration section these options bind from.
    /// </summary>
    public const string SectionName = "IntegrationOAuth";

    /// <summary>
    /// Frontend origins the app may send the OAuth callback redirect to. A client-supplied redirect target
    /// is rejected unless it matches one of these. Supports a trailing-<c>*</c> prefix wildcard
    /// (e.g. <c>https://app.example/*</c>).
    /// </summary>
    public List<string> AllowedRedirectUris { get; set; } = new();

    /// <summary>Per-provider credentials, keyed by integration code.</summary>
    public Dictionary<string, ProviderOAuthOptions> Providers { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An unknown code yields empty credentials instead of throwing, so callers must check for an
    /// empty ClientId or URLs themselves.
    /// </summary>
    public ProviderOAuthOptions GetProvider(string code)
        => Providers.TryGetValue(code, out var p) ? p : new ProviderOAuthOptions();

    /// <summary>
    /// With an empty AllowedRedirectUris list, every redirect is refused. Matching ignores case.
    /// </summary>
    public bool IsRedirectAllowed(string redirectUri)
    {
        if (string.IsNullOrWhiteSpace(redirectUri)) return false;

        foreach (var entry in AllowedRedirectUris)
        {
            if (string.IsNullOrWhiteSpace(entry)) continue;

            if (entry.EndsWith("*", StringComparison.Ordinal))
            {
                // Drops only the final '*'. A lone "*" entry leaves an empty prefix, which every
                // non-blank URI starts with.
                var prefix = entry[..^1];
                if (redirectUri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return true;
                continue;
            }

            // Entries without "*" must match the whole URI exactly, ignoring case.
            if (string.Equals(entry, redirectUri, StringComparison.OrdinalIgnoreCase)) return true;
        }

        return false;
    }
}

/// <summary>
/// Empty strings, not null, mark unset values.
/// </summary>
public sealed class ProviderOAuthOptions
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>Authorize endpoint. For Salesforce use <c>https://login.salesforce.com/services/oauth2/authorize</c>; for sandboxes <c>https://test.salesforce.com/services/oauth2/authorize</c>.</summary>
    public string AuthorizeUrl { get; set; } = string.Empty;

    /// <summary>Token endpoint, matching the environment.</summary>
    public string TokenUrl { get; set; } = string.Empty;

    /// <summary>OAuth callback URL registered with the provider.</summary>
    public string CallbackUrl { get; set; } = string.Empty;

    /// <summary>Space-separated OAuth scopes.</summary>
    public string Scopes { get; set; } = string.Empty;
}
