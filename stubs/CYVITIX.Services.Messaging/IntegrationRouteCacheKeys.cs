// Stand-in for the messaging library's route cache keys, written from how src/ uses them.
namespace CYVITIX.Services.Messaging.Constants;

/// <summary>
/// Redis keys of the per-tenant set of event types that some integration of the tenant routes.
/// </summary>
public static class IntegrationRouteCacheKeys
{
    /// <summary>How long a written route set lives before it must be rebuilt.</summary>
    public static readonly TimeSpan Ttl = TimeSpan.FromHours(1);

    public static string ForTenant(string tenantCode) => $"integration:routes:{tenantCode}";
}
