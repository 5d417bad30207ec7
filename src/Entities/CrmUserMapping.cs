/*
 * Links one tenant user to a remote user id under a tenant integration, keeping the remote email
 * and name alongside; a mapping can be disabled without deleting it.
 */
using System.ComponentModel.DataAnnotations;

namespace CYVITIX.Integration.Core.Entities;

public class CrmUserMapping
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }
    public TenantIntegration TenantIntegration { get; set; } = null!;

    public Guid TenantUserId { get; set; }

    [MaxLength(256)]
    public string RemoteUserId { get; set; } = string.Empty;

    [MaxLength(256)]
    public string? RemoteUserEmail { get; set; }

    [MaxLength(256)]
    public string? RemoteUserName { get; set; }

    public bool Enabled { get; set; } = true;
}
