using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CYVITIX.Integration.Core.Security;

/// <summary>
/// SSRF protection for customer-configured destinations. A webhook URL builder could
/// otherwise point the integration host at internal services (localhost, link-local,
/// RFC1918), including the cloud metadata endpoint at <c>169.254.169.254</c>.
/// Applied at configuration time (<see cref="ValidateWebhookUrl"/>) and again at
/// connect time (<see cref="CreateGuardedHandler"/>) so DNS rebinding cannot slip
/// through.
/// </summary>
public static class OutboundUrlPolicy
{
    /// <summary>
    /// Configuration/environment key that permits non-public webhook targets. For
    /// development and tests only — never set this in production.
    /// </summary>
    public const string AllowPrivateTargetsConfigKey = "IntegrationOutbound:AllowPrivateNetworkTargets";

    /// <summary>
    /// The leading dot matches whole trailing labels only, so "printer.local" is blocked while
    /// "api.localbank.com" is not. Host names without any dot are rejected separately below.
    /// </summary>
    private static readonly string[] BlockedHostSuffixes =
    {
        ".localhost", ".local", ".internal", ".localdomain", ".home.arpa",
    };

    /// <summary>
    /// Validates a customer-configured webhook URL. Returns null when acceptable,
    /// otherwise a human-readable reason.
    /// </summary>
    public static string ValidateWebhookUrl(string url, bool allowPrivateTargets = false)
    {
        // Plain http passes this first gate so that private-targets mode can still accept http
        // endpoints; https is enforced only after that mode is ruled out.
        if (string.IsNullOrWhiteSpace(url) ||
            !System.Uri.TryCreate(url.Trim(), System.UriKind.Absolute, out var uri) ||
            (uri.Scheme != System.Uri.UriSchemeHttps && uri.Scheme != System.Uri.UriSchemeHttp))
        {
            return "Webhook URL must be an absolute https:// URL";
        }

        // With private targets allowed, none of the later rules apply: https, user info and host
        // checks are all skipped.
        if (allowPrivateTargets)
        {
            return null;
        }

        if (uri.Scheme != System.Uri.UriSchemeHttps)
        {
            return "Webhook URL must use https://";
        }

        if (!string.IsNullOrEmpty(uri.UserInfo))
        {
            return "Webhook URL must not contain a username or password";
        }

        // IdnHost gives the ASCII (punycode) form, and lowercasing lets the ordinal suffix compare
        // work. Dropping the trailing dot makes "localhost." match "localhost".
        var host = uri.IdnHost.TrimEnd('.').ToLowerInvariant();

        // IPv6 literals keep their brackets in the URI host, so the brackets are stripped before
        // parsing.
        if (IPAddress.TryParse(host.Trim('[', ']'), out var literal))
        {
            return IsPublicAddress(literal)
                ? null
                : "Webhook URL must point to a public internet address. Localhost, private network, link-local and cloud metadata addresses are not allowed";
        }

        // A name with no dots (e.g. "localhost") is never a public webhook target.
        if (host == "localhost" || !host.Contains('.') || BlockedHostSuffixes.Any(s => host.EndsWith(s, System.StringComparison.Ordinal)))
        {
            return "Webhook URL must use a public host name. Localhost and internal host names are not allowed";
        }

        return null;
    }

    /// <summary>True when the address is publicly routable.</summary>
    public static bool IsPublicAddress(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();

        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
            var b = address.GetAddressBytes();

            return b[0] switch
            {
                0 => false,                                      // 0.0.0.0/8
                10 => false,                                     // RFC1918
                100 when b[1] is >= 64 and <= 127 => false,      // carrier-grade NAT
                127 => false,                                    // loopback
                169 when b[1] == 254 => false,                   // link-local (cloud metadata)
                172 when b[1] is >= 16 and <= 31 => false,       // RFC1918
                192 when b[1] == 0 && b[2] == 0 => false,        // IETF protocol assignments
                192 when b[1] == 0 && b[2] == 2 => false,        // TEST-NET-1
                192 when b[1] == 168 => false,                   // RFC1918
                198 when b[1] is 18 or 19 => false,              // benchmarking
                198 when b[1] == 51 && b[2] == 100 => false,     // TEST-NET-2
                203 when b[1] == 0 && b[2] == 113 => false,      // TEST-NET-3
                >= 224 => false,                                 // multicast + reserved
                _ => true,
            };
        }

        if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            if (address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.IPv6Loopback) ||
                address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6Multicast)
            {
                return false;
            }

            var b = address.GetAddressBytes();

            // The 0xFE mask keeps the top seven bits, so first bytes 0xFC and 0xFD both match.
            if ((b[0] & 0xFE) == 0xFC)                                  // fc00::/7 unique local
            {
                return false;
            }

            if (b[0] == 0x20 && b[1] == 0x01 && b[2] == 0x0D && b[3] == 0xB8)
            {
                return false;                                           // 2001:db8::/32 documentation
            }

            // IPv4-embedded-in-IPv6 forms smuggle a private v4 target past the checks above.
            if (b[0] == 0x00 && b[1] == 0x64 && b[2] == 0xFF && b[3] == 0x9B)
            {
                // The last four bytes carry the IPv4 address. For example, 64:ff9b::a00:1 is
                // checked as 10.0.0.1.
                return IsPublicAddress(new IPAddress(b[12..16]));       // 64:ff9b::/96 (WKP/NAT64)
            }

            return true;
        }

        // Address families other than IPv4 and IPv6 are never treated as public.
        return false;
    }

    /// <summary>
    /// An <see cref="HttpClient"/> handler whose sockets can only connect to publicly
    /// routable addresses, re-checked (with the resolved IP pinned) on every connect —
    /// DNS rebinding safe, including across redirects.
    /// </summary>
    public static SocketsHttpHandler CreateGuardedHandler(bool allowPrivateTargets = false)
    {
        // The bounded connection lifetime makes pooled connections reconnect at least every five
        // minutes, and each reconnect passes through the connect callback again.
        var handler = new SocketsHttpHandler
        {
            PooledConnectionLifetime = System.TimeSpan.FromMinutes(5),
            MaxAutomaticRedirections = 3,
        };

        if (allowPrivateTargets)
        {
            return handler;
        }

        handler.ConnectCallback = async (context, cancellationToken) =>
        {
            var host = context.DnsEndPoint.Host;

            // A literal IP host skips DNS and is checked as given.
            var addresses = IPAddress.TryParse(host, out var literal)
                ? new[] { literal }
                : await Dns.GetHostAddressesAsync(host, cancellationToken).ConfigureAwait(false);

            var publicAddresses = addresses.Where(IsPublicAddress).ToArray();

            // A single non-public address rejects the whole host rather than being filtered out,
            // so a mixed answer is never dialled. An empty DNS answer is rejected too.
            if (publicAddresses.Length == 0 || publicAddresses.Length != addresses.Length)
            {
                throw new HttpRequestException(
                    $"Blocked outbound request to '{host}': it resolves to a non-public address");
            }

            // Connect by IP so the resolution verified above is the one actually dialled
            // (DNS rebinding); passing multiple addresses lets the socket fall back
            // across address families.
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };

            try
            {
                await socket.ConnectAsync(publicAddresses, context.DnsEndPoint.Port, cancellationToken)
                    .ConfigureAwait(false);

                // The stream owns the socket from here on, so disposing the stream closes it. The
                // catch disposes the socket itself only because no stream exists yet.
                return new NetworkStream(socket, ownsSocket: true);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        };

        return handler;
    }
}
