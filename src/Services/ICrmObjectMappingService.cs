using CYVITIX.Integration.Core.Entities;

namespace CYVITIX.Integration.Core.Services;

/// <summary>
/// Records and looks up the mapping between a local entity and the remote CRM object created for it.
/// </summary>
public interface ICrmObjectMappingService
{
    /// <summary>
    /// Upserts a mapping row for a local entity and a remote object type, so it can be looked up again later.
    /// </summary>
    Task UpsertAsync(
        string tenantCode,
        Guid tenantIntegrationId,
        string integrationCode,
        string localEntityType,
        string localEntityId,
        string remoteObjectType,
        string? remoteObjectId,
        string? remoteParentId = null,
        string? metadataJson = null,
        CancellationToken cancellationToken = default);

    /// <summary>Looks up a single mapping by its full (integration, local entity, remote object type) key.</summary>
    Task<CrmObjectMapping?> FindAsync(
        Guid tenantIntegrationId,
        string localEntityType,
        string localEntityId,
        string remoteObjectType,
        CancellationToken cancellationToken = default);

    /// <summary>All mappings recorded for one local entity of a tenant.</summary>
    Task<IReadOnlyList<CrmObjectMapping>> ListForLocalEntityAsync(
        string tenantCode,
        string localEntityType,
        string localEntityId,
        CancellationToken cancellationToken = default);
}
