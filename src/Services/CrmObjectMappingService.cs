/*
 * Stores and looks up links between a local entity and the object that represents it on a remote
 * connection, using the integration Entity Framework context. A mapping is keyed by connection id,
 * local entity type, local entity id and remote object type. UpsertAsync and FindAsync match on
 * that key. ListForLocalEntityAsync gathers every mapping for one local entity across a tenant,
 * selected by tenant code.
 */
using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace CYVITIX.Integration.Core.Services;

public sealed class CrmObjectMappingService : ICrmObjectMappingService
{
	private readonly IntegrationDbContext _db;

	public CrmObjectMappingService(IntegrationDbContext db)
	{
		_db = db;
	}

	/// <summary>
	/// Inserts when no row matches the key and otherwise updates the row in place. Each call saves
	/// on its own, so callers need no later save. An update changes only the remote id, parent id,
	/// metadata and UpdatedAt, so the tenant and integration codes stay as first inserted.
	/// </summary>
	public async Task UpsertAsync(string tenantCode, Guid tenantIntegrationId, string integrationCode, string localEntityType, string localEntityId, string remoteObjectType, string remoteObjectId, string? remoteParentId = null, string? metadataJson = null, CancellationToken cancellationToken = default)
	{
		CrmObjectMapping entity = await _db.CrmObjectMappings.FirstOrDefaultAsync(x => x.TenantIntegrationId == tenantIntegrationId && x.LocalEntityType == localEntityType && x.LocalEntityId == localEntityId && x.RemoteObjectType == remoteObjectType, cancellationToken).ConfigureAwait(false);
		if (entity == null)
		{
			_db.CrmObjectMappings.Add(new CrmObjectMapping
			{
				Id = Guid.NewGuid(),
				TenantCode = tenantCode,
				TenantIntegrationId = tenantIntegrationId,
				IntegrationCode = integrationCode,
				LocalEntityType = localEntityType,
				LocalEntityId = localEntityId,
				RemoteObjectType = remoteObjectType,
				RemoteObjectId = remoteObjectId,
				RemoteParentId = remoteParentId,
				MetadataJson = metadataJson,
				CreatedAt = DateTimeOffset.UtcNow,
				UpdatedAt = DateTimeOffset.UtcNow
			});
		}
		else
		{
			entity.RemoteObjectId = remoteObjectId;
			// A null parent id or metadata means keep the stored value, so a null argument cannot
			// clear it. RemoteObjectId, by contrast, is always overwritten.
			entity.RemoteParentId = remoteParentId ?? entity.RemoteParentId;
			entity.MetadataJson = metadataJson ?? entity.MetadataJson;
			entity.UpdatedAt = DateTimeOffset.UtcNow;
		}
		await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
	}

	public Task<CrmObjectMapping?> FindAsync(Guid tenantIntegrationId, string localEntityType, string localEntityId, string remoteObjectType, CancellationToken cancellationToken = default)
	{
		// Uses the same key as UpsertAsync. The entity it returns is tracked by the context,
		// unlike the results of ListForLocalEntityAsync.
		return _db.CrmObjectMappings.FirstOrDefaultAsync(x => x.TenantIntegrationId == tenantIntegrationId && x.LocalEntityType == localEntityType && x.LocalEntityId == localEntityId && x.RemoteObjectType == remoteObjectType, cancellationToken);
	}

	public async Task<IReadOnlyList<CrmObjectMapping>> ListForLocalEntityAsync(string tenantCode, string localEntityType, string localEntityId, CancellationToken cancellationToken = default)
	{
		// Results are untracked, so changes made to them are not saved by this context. The filter
		// uses tenant code instead of connection id, so mappings from every connection of the
		// tenant are returned.
		return await _db.CrmObjectMappings.AsNoTracking().Where(x => x.TenantCode == tenantCode && x.LocalEntityType == localEntityType && x.LocalEntityId == localEntityId).ToListAsync(cancellationToken).ConfigureAwait(false);
	}
}
