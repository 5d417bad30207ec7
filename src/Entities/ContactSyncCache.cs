/*
 * Caches one resolved remote contact, and optionally its company, per tenant integration and
 * lookup hash, along with free-form metadata JSON and the UTC time of the last sync, which
 * defaults to construction time.
 */
using System.ComponentModel.DataAnnotations;

namespace CYVITIX.Integration.Core.Entities;

public class ContactSyncCache
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }

    [MaxLength(64)]
    public string TenantCode { get; set; } = string.Empty;

    [MaxLength(128)]
    public string LookupHash { get; set; } = string.Empty;

    [MaxLength(256)]
    public string RemoteContactId { get; set; } = string.Empty;

    [MaxLength(256)]
    public string? RemoteCompanyId { get; set; }

    public string? MetadataJson { get; set; }

    public DateTimeOffset LastSyncedAt { get; set; } = DateTimeOffset.UtcNow;
}
