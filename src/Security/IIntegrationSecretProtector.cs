namespace CYVITIX.Integration.Core.Security;

/// <summary>
/// Protects integration provider secrets at rest and resolves them when building configs for
/// the provider clients.
///
/// Stored values carry the "enc:v1:" prefix; <see cref="Unprotect"/> passes plaintext through
/// unchanged so plaintext values (and development configurations — see
/// IntegrationSecretProtector) keep working.
/// </summary>
public interface IIntegrationSecretProtector
{
    /// <summary>Encrypts a secret for storage. Null/empty input and already-protected values pass through unchanged.</summary>
    string? Protect(string? plaintext);

    /// <summary>Decrypts a value read from storage. Values without the envelope prefix pass through unchanged.</summary>
    string? Unprotect(string? stored);
}
