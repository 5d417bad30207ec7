// Stand-in for the service base library's secret field encryption: the V1$ envelope over ASP.NET
// Core Data Protection.
using Microsoft.AspNetCore.DataProtection;

namespace CYVITIX.Service.Base.Security;

/// <summary>Encrypts secret columns for storage.</summary>
public interface ISecretFieldEncryption
{
    string Protect(string plain);
    string Unprotect(string value);
    bool IsCiphertextFormat(string value);
}

/// <summary>
/// Stored form: <c>V1$</c> followed by the Data Protection ciphertext. Values without the prefix
/// are legacy plaintext and read through unchanged.
/// </summary>
public sealed class SecretFieldEncryption(IDataProtectionProvider provider) : ISecretFieldEncryption
{
    private const string Prefix = "V1$";

    private readonly IDataProtector _protector = provider.CreateProtector("CYVITIX.Service.Base.SecretFields.V1");

    /// <summary>Null, empty and already enveloped values are returned as they are.</summary>
    public string Protect(string plain)
        => string.IsNullOrEmpty(plain) || IsCiphertextFormat(plain) ? plain : Prefix + _protector.Protect(plain);

    public string Unprotect(string value)
        => IsCiphertextFormat(value) ? _protector.Unprotect(value[Prefix.Length..]) : value;

    public bool IsCiphertextFormat(string value) => value?.StartsWith(Prefix, StringComparison.Ordinal) == true;
}
