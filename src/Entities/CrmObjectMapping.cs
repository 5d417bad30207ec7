/*
 * Links one local entity, identified by type and id, to a remote object type and id under a tenant
 * integration, with an optional remote parent id and metadata JSON.
 */
using System.ComponentModel.DataAnnotations;

namespace CYVITIX.Integration.Core.Entities;

public class CrmObjectMapping
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }

    [MaxLength(64)]
    public string TenantCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string IntegrationCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string LocalEntityType { get; set; } = string.Empty;

    [MaxLength(128)]
    public string LocalEntityId { get; set; } = string.Empty;

    [MaxLength(64)]
    public string RemoteObjectType { get; set; } = string.Empty;

    [MaxLength(256)]
    public string RemoteObjectId { get; set; } = string.Empty;

    [MaxLength(256)]
    public string? RemoteParentId { get; set; }

    public string? MetadataJson { get; set; }

    /// <summary>
    /// Both timestamps default to the UTC instant of construction, so UpdatedAt equals CreatedAt
    /// until code sets it again.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}
