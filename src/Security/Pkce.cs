using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CYVITIX.Integration.Core.Security;

/// <summary>
/// RFC 7636 PKCE (S256) for OAuth 2.0 public-client authorization code flows.
/// </summary>
public static class Pkce
{
    /// <summary>Only method accepted for public client flows (RFC 7636 §4.2).</summary>
    public const string ChallengeMethodS256 = "S256";

    // RFC 7636 §4.1: the code verifier is a high-entropy 43–128 character string from
    // the unreserved URI charset.
    private static readonly Regex VerifierCharset = new("^[A-Za-z0-9\\-._~]{43,128}\\z", RegexOptions.Compiled);

    /// <summary>
    /// Generates a verifier and S256 challenge pair per RFC 7636.
    /// </summary>
    public static Pair CreatePair()
    {
        var verifier = CreateVerifier();
        return new Pair(verifier, CreateS256Challenge(verifier), ChallengeMethodS256);
    }

    /// <summary>Creates a high-entropy verifier of <paramref name="size"/> characters.</summary>
    public static string CreateVerifier(int size = 64)
    {
        // The 43–128 bounds match the verifier regex, so every generated verifier passes
        // IsValidVerifier.
        if (size is < 43 or > 128)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "PKCE verifier length must be 43–128.");
        }

        // There are 66 characters, all from the RFC 7636 unreserved set. Each random byte picks
        // one by remainder: byte 70 gives index 4, which is 'E'.
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";
        var bytes = RandomNumberGenerator.GetBytes(size);
        var chars = new char[size];

        for (var i = 0; i < size; i++)
        {
            chars[i] = Alphabet[bytes[i] % Alphabet.Length];
        }

        return new string(chars);
    }

    /// <summary>S256 challenge = base64url(SHA256(verifier ASCII)) without padding.</summary>
    public static string CreateS256Challenge(string codeVerifier)
    {
        if (!IsValidVerifier(codeVerifier))
        {
            throw new ArgumentException("Invalid PKCE code_verifier.", nameof(codeVerifier));
        }

        // ASCII encoding is exact because the charset has already been validated. SHA-256 yields
        // 32 bytes, which is 44 base64 characters with one '='; after trimming, every challenge is
        // 43 characters.
        return Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
    }

    /// <summary>True when the verifier matches RFC 7636 length and charset rules.</summary>
    public static bool IsValidVerifier(string codeVerifier) =>
        !string.IsNullOrWhiteSpace(codeVerifier) && VerifierCharset.IsMatch(codeVerifier);

    /// <summary>True when the challenge is URL-safe and within spec length bounds.</summary>
    public static bool IsValidChallenge(string codeChallenge)
    {
        // This accepts the full spec length range, although an S256 challenge built here is always
        // exactly 43 characters.
        if (string.IsNullOrWhiteSpace(codeChallenge) || codeChallenge.Length is < 43 or > 128)
        {
            return false;
        }

        return Regex.IsMatch(codeChallenge, "^[A-Za-z0-9\\-_]+\\z");
    }

    /// <summary>Constant-time verification that <paramref name="codeChallenge"/> is S256 over the verifier.</summary>
    public static bool VerifyS256(string codeVerifier, string codeChallenge)
    {
        if (!IsValidVerifier(codeVerifier) || !IsValidChallenge(codeChallenge))
        {
            return false;
        }

        // The challenge is recomputed from the verifier and compared byte by byte in fixed time,
        // so the comparison time does not reveal how many leading characters match.
        var expected = Encoding.ASCII.GetBytes(CreateS256Challenge(codeVerifier));
        var actual = Encoding.ASCII.GetBytes(codeChallenge);

        return expected.Length == actual.Length && CryptographicOperations.FixedTimeEquals(expected, actual);
    }

    /// <summary>
    /// This is base64url: '+' becomes '-', '/' becomes '_', and '=' padding is dropped.
    /// </summary>
    private static string Base64UrlEncode(byte[] data) =>
        Convert.ToBase64String(data)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');

    /// <summary>Verifier + challenge material for a single authorization request.</summary>
    public sealed record Pair(string CodeVerifier, string CodeChallenge, string CodeChallengeMethod);
}
