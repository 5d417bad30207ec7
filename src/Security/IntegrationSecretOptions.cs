namespace CYVITIX.Integration.Core.Security;

/// <summary>
/// Configuration for integration secret protection: the <c>IntegrationSecrets</c> section.
///
/// Required in every deployment environment:
///   IntegrationSecrets__ActiveKeyId = "2026-07"
///   IntegrationSecrets__Keys__2026-07 = base64 of 32 random bytes
///
/// To rotate: add a new key id with its key and switch ActiveKeyId; keep the old key while
/// values encrypted with it are still stored. Keys are secrets: inject them from your
/// platform's secret store — never commit them into appsettings*.json.
/// </summary>
public sealed class IntegrationSecretOptions
{
    /// <summary>
    /// Appears in every configuration error message, so renaming it changes both the section that
    /// is bound and the text operators see.
    /// </summary>
    public const string SectionName = "IntegrationSecrets";

    /// <summary>Key id used for new writes. Must be a key of <see cref="Keys"/> (except in development passthrough).</summary>
    public string? ActiveKeyId { get; set; }

    /// <summary>Keys by id, each a base64-encoded 32-byte AES-256 key.</summary>
    public Dictionary<string, string> Keys { get; set; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Development/test escape hatch only: when true and <see cref="Keys"/> is empty, secrets
    /// pass through unencrypted. Never enable this in test or production configuration —
    /// unconfigured protection is a startup error by design.
    /// </summary>
    public bool AllowPlaintext { get; set; }
}
