using CYVITIX.Integration.Core.Entities;

namespace CYVITIX.Integration.Core.Services;

/// <summary>
/// Maintains the routing cache of enabled tenant integrations.
/// </summary>
public interface IIntegrationRouteCacheWriter
{
    /// <summary>Rebuilds the route entries for one tenant.</summary>
    Task RefreshTenantAsync(string tenantCode, CancellationToken cancellationToken = default);

    /// <summary>Re-evaluates the route entries of one connection.</summary>
    Task RefreshConnectionAsync(Guid connectionId, CancellationToken cancellationToken = default);

    /// <summary>Writes the route entries for the given connections of a tenant.</summary>
    Task WriteAsync(string tenantCode, IEnumerable<TenantIntegration> connections, CancellationToken cancellationToken = default);
}
