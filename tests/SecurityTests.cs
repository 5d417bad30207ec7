using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using CYVITIX.Integration.Core.Configuration;
using CYVITIX.Integration.Core.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace CYVITIX.Integration.Core.Tests;

public sealed class SecurityTests
{
    [Fact]
    public void OAuth_options_bind_providers_and_redirects_matched_ignoring_case()
    {
        using var services = IntegrationHost.Build(new()
        {
            ["IntegrationOAuth:Providers:Salesforce:ClientId"] = "sf-client",
            ["IntegrationOAuth:AllowedRedirectUris:0"] = "https://app.example.com/callback",
            ["IntegrationOAuth:AllowedRedirectUris:1"] = "https://desktop.example.com/*",
        });
        var options = services.GetRequiredService<IOptions<IntegrationOAuthOptions>>().Value;

        Assert.Equal("sf-client", options.GetProvider("SALESFORCE").ClientId);
        Assert.Equal("", options.GetProvider("zoho").ClientId);
        Assert.True(options.IsRedirectAllowed("HTTPS://APP.example.com/callback"));
        Assert.False(options.IsRedirectAllowed("https://app.example.com/callback/more"));
        Assert.True(options.IsRedirectAllowed("https://Desktop.example.com/any/path"));
        Assert.False(options.IsRedirectAllowed("https://desktop.example.org/"));
        Assert.False(options.IsRedirectAllowed(" "));
        Assert.False(new IntegrationOAuthOptions().IsRedirectAllowed("https://app.example.com/callback"));
    }

    [Theory]
    [InlineData("", "Webhook URL must be an absolute https:// URL")]
    [InlineData("ftp://hooks.example.com/x", "Webhook URL must be an absolute https:// URL")]
    [InlineData("http://hooks.example.com/x", "Webhook URL must use https://")]
    [InlineData("https://user:pass@hooks.example.com/x", "Webhook URL must not contain a username or password")]
    [InlineData("https://10.1.2.3/x", "Webhook URL must point to a public internet address. Localhost, private network, link-local and cloud metadata addresses are not allowed")]
    [InlineData("https://[::ffff:169.254.169.254]/x", "Webhook URL must point to a public internet address. Localhost, private network, link-local and cloud metadata addresses are not allowed")]
    [InlineData("https://LOCALHOST./x", "Webhook URL must use a public host name. Localhost and internal host names are not allowed")]
    [InlineData("https://intranet/x", "Webhook URL must use a public host name. Localhost and internal host names are not allowed")]
    [InlineData("https://printer.local/x", "Webhook URL must use a public host name. Localhost and internal host names are not allowed")]
    [InlineData("https://api.localbank.com/x", null)]
    [InlineData("https://8.8.8.8/x", null)]
    [InlineData("https://[2606:4700::1111]/x", null)]
    public void Webhook_urls_follow_the_scheme_user_info_and_host_rules(string url, string? reason)
    {
        Assert.Equal(reason, OutboundUrlPolicy.ValidateWebhookUrl(url));
    }

    [Fact]
    public void Private_targets_mode_accepts_any_http_or_https_url_but_no_other_scheme()
    {
        Assert.Null(OutboundUrlPolicy.ValidateWebhookUrl("http://user:pass@localhost:8080/x", allowPrivateTargets: true));
        Assert.NotNull(OutboundUrlPolicy.ValidateWebhookUrl("ftp://localhost/x", allowPrivateTargets: true));
    }

    [Theory]
    [InlineData("0.1.2.3", false)]
    [InlineData("100.64.0.1", false)]
    [InlineData("100.128.0.1", true)]
    [InlineData("127.0.0.1", false)]
    [InlineData("169.254.169.254", false)]
    [InlineData("172.16.0.1", false)]
    [InlineData("172.32.0.1", true)]
    [InlineData("192.0.0.8", false)]
    [InlineData("192.0.2.1", false)]
    [InlineData("192.168.1.1", false)]
    [InlineData("198.19.0.1", false)]
    [InlineData("198.51.100.1", false)]
    [InlineData("203.0.113.1", false)]
    [InlineData("224.0.0.1", false)]
    [InlineData("93.184.216.34", true)]
    [InlineData("::", false)]
    [InlineData("::1", false)]
    [InlineData("fe80::1", false)]
    [InlineData("fec0::1", false)]
    [InlineData("ff02::1", false)]
    [InlineData("fd00::1", false)]
    [InlineData("2001:db8::1", false)]
    [InlineData("::ffff:192.168.0.1", false)]
    [InlineData("::ffff:8.8.8.8", true)]
    [InlineData("64:ff9b::a00:1", false)]
    [InlineData("64:ff9b::808:808", true)]
    [InlineData("2606:4700::1111", true)]
    public void Addresses_are_public_only_outside_local_private_and_reserved_ranges(string address, bool isPublic)
    {
        Assert.Equal(isPublic, OutboundUrlPolicy.IsPublicAddress(IPAddress.Parse(address)));
    }

    [Fact]
    public async Task Webhook_client_refuses_loopback_unless_private_targets_are_allowed()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        var url = $"http://127.0.0.1:{port}/hook";

        using (var guarded = IntegrationHost.Build(new()))
        {
            var client = guarded.GetRequiredService<IHttpClientFactory>().CreateClient("integration-webhook");
            client.Timeout = TimeSpan.FromSeconds(5);
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(url));
            Assert.Contains("non-public", error.ToString());
        }

        using var open = IntegrationHost.Build(new() { [OutboundUrlPolicy.AllowPrivateTargetsConfigKey] = "true" });
        var served = listener.GetContextAsync().ContinueWith(t => { t.Result.Response.StatusCode = 204; t.Result.Response.Close(); });
        using var response = await open.GetRequiredService<IHttpClientFactory>().CreateClient("integration-webhook").GetAsync(url);
        await served;
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
    }

    [Fact]
    public void Pkce_pair_verifies_and_a_changed_verifier_or_challenge_does_not()
    {
        var pair = Pkce.CreatePair();
        Assert.Equal((64, 43, "S256"), (pair.CodeVerifier.Length, pair.CodeChallenge.Length, pair.CodeChallengeMethod));
        Assert.True(Pkce.VerifyS256(pair.CodeVerifier, pair.CodeChallenge));
        Assert.False(Pkce.VerifyS256(pair.CodeVerifier[..^1] + (pair.CodeVerifier[^1] == 'a' ? 'b' : 'a'), pair.CodeChallenge));
        Assert.False(Pkce.VerifyS256(pair.CodeVerifier, pair.CodeChallenge[..^1] + (pair.CodeChallenge[^1] == 'a' ? 'b' : 'a')));
        // RFC 7636 appendix B.
        Assert.Equal("E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM", Pkce.CreateS256Challenge("dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk"));
    }

    [Fact]
    public void Pkce_refuses_bad_lengths_and_characters()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => Pkce.CreateVerifier(42));
        Assert.Throws<ArgumentOutOfRangeException>(() => Pkce.CreateVerifier(129));
        Assert.Equal(128, Pkce.CreateVerifier(128).Length);
        Assert.True(Pkce.IsValidVerifier(Pkce.CreateVerifier(43)));
        Assert.False(Pkce.IsValidVerifier(new string('a', 42)));
        Assert.False(Pkce.IsValidVerifier(new string('a', 42) + "+"));
        Assert.False(Pkce.IsValidVerifier(new string('a', 43) + "\n"));
        Assert.Throws<ArgumentException>(() => Pkce.CreateS256Challenge(new string('a', 129)));
        Assert.True(Pkce.IsValidChallenge(new string('-', 128)));
        Assert.False(Pkce.IsValidChallenge(new string('a', 42)));
        Assert.False(Pkce.IsValidChallenge(new string('a', 42) + "="));
        Assert.False(Pkce.IsValidChallenge(new string('a', 43) + "\n"));
        Assert.False(Pkce.VerifyS256(new string('a', 43), new string('a', 42) + "."));
    }

    private const string Key1 = "MDEyMzQ1Njc4OTAxMjM0NTY3ODkwMTIzNDU2Nzg5MDE=";
    private const string Key2 = "YWJjZGVmZ2hpamtsbW5vcHFyc3R1dnd4eXoxMjM0NTY=";

    private static IntegrationSecretProtector Protector(params (string Key, string? Value)[] settings) =>
        new(new ConfigurationBuilder().AddInMemoryCollection(settings.ToDictionary(x => IntegrationSecretOptions.SectionName + ":" + x.Key, x => x.Value)).Build()
            .GetSection(IntegrationSecretOptions.SectionName).Get<IntegrationSecretOptions>() ?? new IntegrationSecretOptions());

    [Fact]
    public void Secrets_round_trip_and_stay_readable_after_key_rotation()
    {
        var before = Protector(("ActiveKeyId", "2026-07"), ("Keys:2026-07", Key1));
        var stored = before.Protect("s3cret")!;
        Assert.StartsWith("enc:v1:2026-07:", stored);
        Assert.NotEqual(stored, before.Protect("s3cret"));
        Assert.Equal(stored, before.Protect(stored));
        Assert.Equal("s3cret", before.Unprotect(stored));
        Assert.Equal("legacy", before.Unprotect("legacy"));
        Assert.Null(before.Protect(null));
        Assert.Equal("", before.Protect(""));

        var after = Protector(("ActiveKeyId", "2027-01"), ("Keys:2026-07", Key1), ("Keys:2027-01", Key2));
        Assert.Equal("s3cret", after.Unprotect(stored));
        Assert.StartsWith("enc:v1:2027-01:", after.Protect("s3cret"));
        Assert.Contains("'2026-07'", Assert.Throws<CryptographicException>(() => Protector(("ActiveKeyId", "2027-01"), ("Keys:2027-01", Key2)).Unprotect(stored)).Message);
    }

    [Fact]
    public void Changed_or_malformed_envelopes_fail_to_decrypt()
    {
        var protector = Protector(("ActiveKeyId", "a"), ("Keys:a", Key1), ("Keys:b", Key1));
        var stored = protector.Protect("s3cret")!;
        var blob = Convert.FromBase64String(stored["enc:v1:a:".Length..]);
        blob[^1] ^= 1;
        Assert.ThrowsAny<CryptographicException>(() => protector.Unprotect("enc:v1:a:" + Convert.ToBase64String(blob)));
        Assert.ThrowsAny<CryptographicException>(() => protector.Unprotect("enc:v1:b:" + stored["enc:v1:a:".Length..]));
        Assert.Equal("Malformed protected secret", Assert.Throws<CryptographicException>(() => protector.Unprotect("enc:v1:nokeyid")).Message);
        Assert.Equal("Malformed protected secret", Assert.Throws<CryptographicException>(() => protector.Unprotect("enc:v1:a:AAAA")).Message);
    }

    [Fact]
    public void Missing_or_bad_secret_configuration_throws_and_only_AllowPlaintext_passes_through()
    {
        string Error(params (string, string?)[] settings) => Assert.Throws<InvalidOperationException>(() => Protector(settings)).Message;

        Assert.StartsWith("IntegrationSecrets is not configured.", Error());
        Assert.Equal("IntegrationSecrets: key 'a' is not valid base64", Error(("ActiveKeyId", "a"), ("Keys:a", "not base64!")));
        Assert.Equal("IntegrationSecrets: key 'a' must be 32 bytes (AES-256)", Error(("ActiveKeyId", "a"), ("Keys:a", "AAAA")));
        Assert.Equal("IntegrationSecrets: key ids must be non-empty and must not contain ':'", 
            Assert.Throws<InvalidOperationException>(() => new IntegrationSecretProtector(new IntegrationSecretOptions { ActiveKeyId = "a:b", Keys = { ["a:b"] = Key1 } })).Message);
        Assert.Equal("IntegrationSecrets: ActiveKeyId must name one of the configured Keys", Error(("ActiveKeyId", "b"), ("Keys:a", Key1)));
        Assert.Equal("IntegrationSecrets: ActiveKeyId must name one of the configured Keys", Error(("AllowPlaintext", "true"), ("Keys:a", Key1)));

        var passthrough = Protector(("AllowPlaintext", "true"));
        Assert.Equal("plain", passthrough.Protect("plain"));
        Assert.Throws<CryptographicException>(() => passthrough.Unprotect(Protector(("ActiveKeyId", "a"), ("Keys:a", Key1)).Protect("x")));
    }
}
