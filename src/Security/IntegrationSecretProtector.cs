/*
 * Encrypts provider secrets with AES-256-GCM into a prefixed text envelope and decrypts them back,
 * passing through any value without that envelope. The constructor checks every configured key
 * once and fixes the active key id. Protect writes with the active key, while Unprotect reads the
 * key id back out of the envelope, so any configured key can still decrypt its own values. With no
 * keys and AllowPlaintext set, the active id stays null and Protect returns its input unchanged.
 * Both directions pass the same AssociatedData bytes, so the prefix and key id must match on
 * decryption.
 */
using System.Security.Cryptography;
using System.Text;

namespace CYVITIX.Integration.Core.Security;

/// <summary>
/// AES-256-GCM protection for integration provider secrets.
///
/// Stored form: "enc:v1:{keyId}:{base64(nonce[12] | ciphertext | tag[16])}".
/// keyId rides in the envelope so a key can be rotated without a flag-day: old keys stay in
/// configuration so values written with them can still be decrypted.
/// </summary>
public sealed class IntegrationSecretProtector : IIntegrationSecretProtector
{
    private const string Prefix = "enc:v1:";
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly Dictionary<string, byte[]> _keys;
    private readonly string? _activeKeyId;

    public IntegrationSecretProtector(IntegrationSecretOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        _keys = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        foreach (var (id, b64) in options.Keys)
        {
            // Unprotect splits the envelope at the first ':' after the prefix, so an id such as
            // "a:b" would be read back as "a".
            if (string.IsNullOrWhiteSpace(id) || id.Contains(':'))
                throw new InvalidOperationException($"{IntegrationSecretOptions.SectionName}: key ids must be non-empty and must not contain ':'");
            byte[] key;
            try { key = Convert.FromBase64String(b64 ?? string.Empty); }
            catch (FormatException) { throw new InvalidOperationException($"{IntegrationSecretOptions.SectionName}: key '{id}' is not valid base64"); }
            // A key that decodes to any other length, such as 16 bytes, fails here at startup
            // instead of at the first encrypt or decrypt.
            if (key.Length != 32)
                throw new InvalidOperationException($"{IntegrationSecretOptions.SectionName}: key '{id}' must be 32 bytes (AES-256)");
            _keys[id] = key;
        }

        if (_keys.Count == 0)
        {
            if (!options.AllowPlaintext)
                throw new InvalidOperationException(
                    $"{IntegrationSecretOptions.SectionName} is not configured. Set ActiveKeyId and Keys (32-byte base64) in every environment, " +
                    "or AllowPlaintext=true for local development only.");
            // A null active id is the only condition Protect checks to decide on passthrough.
            _activeKeyId = null;                                 // development passthrough
            return;
        }

        // The active id is checked only when keys exist, so passthrough needs no ActiveKeyId.
        if (string.IsNullOrWhiteSpace(options.ActiveKeyId) || !_keys.ContainsKey(options.ActiveKeyId))
            throw new InvalidOperationException($"{IntegrationSecretOptions.SectionName}: ActiveKeyId must name one of the configured Keys");
        _activeKeyId = options.ActiveKeyId;
    }

    /// <summary>Passthrough instance for tests and local development.</summary>
    public static IIntegrationSecretProtector Passthrough { get; } =
        new IntegrationSecretProtector(new IntegrationSecretOptions { AllowPlaintext = true });

    /// <summary>True when a stored value already carries the encrypted envelope.</summary>
    public static bool IsProtected(string? value) =>
        value?.StartsWith(Prefix, StringComparison.Ordinal) == true;

    public string? Protect(string? plaintext)
    {
        if (string.IsNullOrEmpty(plaintext) || IsProtected(plaintext))
            return plaintext;                                     // null/empty/already protected pass through
        if (_activeKeyId is null)
            return plaintext;                                     // development passthrough

        var key = _keys[_activeKeyId];
        var plain = Encoding.UTF8.GetBytes(plaintext);
        // One buffer holds nonce, ciphertext and tag in that order. For example, a 5-byte
        // plaintext gives 12 + 5 + 16 = 33 bytes.
        var blob = new byte[NonceSize + plain.Length + TagSize];
        var nonce = blob.AsSpan(0, NonceSize);
        // A fresh random nonce on each call means that protecting the same secret twice yields
        // different stored strings.
        RandomNumberGenerator.Fill(nonce);

        using var gcm = new AesGcm(key, TagSize);
        gcm.Encrypt(nonce, plain, blob.AsSpan(NonceSize, plain.Length),
            blob.AsSpan(NonceSize + plain.Length, TagSize), AssociatedData(_activeKeyId));

        // Base64 output never contains ':', so the first ':' after the prefix in Unprotect is
        // always the separator after the key id.
        return Prefix + _activeKeyId + ":" + Convert.ToBase64String(blob);
    }

    public string? Unprotect(string? stored)
    {
        if (string.IsNullOrEmpty(stored) || !IsProtected(stored))
            return stored;                                        // plaintext reads through unchanged

        var rest = stored[Prefix.Length..];
        var sep = rest.IndexOf(':');
        // The sep <= 0 test covers both a missing separator (-1) and an empty key id (0).
        if (sep <= 0)
            throw new CryptographicException("Malformed protected secret");

        var keyId = rest[..sep];
        if (!_keys.TryGetValue(keyId, out var key))
            throw new CryptographicException($"Secret was encrypted with key '{keyId}', which is not in {IntegrationSecretOptions.SectionName}:Keys");

        // Invalid base64 makes this call throw FormatException, not CryptographicException.
        var blob = Convert.FromBase64String(rest[(sep + 1)..]);
        // At least 28 bytes are needed: the nonce plus the tag around an empty ciphertext.
        if (blob.Length < NonceSize + TagSize)
            throw new CryptographicException("Malformed protected secret");

        int cipherLen = blob.Length - NonceSize - TagSize;
        var plain = new byte[cipherLen];

        using var gcm = new AesGcm(key, TagSize);
        // Decrypt throws a CryptographicException if the tag does not verify, for example when the
        // bytes or the associated data were changed.
        gcm.Decrypt(blob.AsSpan(0, NonceSize), blob.AsSpan(NonceSize, cipherLen),
            blob.AsSpan(NonceSize + cipherLen, TagSize), plain, AssociatedData(keyId));

        return Encoding.UTF8.GetString(plain);
    }

    // The envelope prefix + key id are authenticated but not encrypted: tampering with either
    // (downgrading to enc:v0, swapping keyIds) fails decryption instead of silently misdecoding.
    private static byte[] AssociatedData(string keyId) => Encoding.UTF8.GetBytes(Prefix + keyId);
}
