/*
 * Stores one key and value preference for a tenant integration; the key is capped at 128
 * characters while the value has no length limit.
 */
using System.ComponentModel.DataAnnotations;

namespace CYVITIX.Integration.Core.Entities;

public class IntegrationPreference
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }
    public TenantIntegration TenantIntegration { get; set; } = null!;

    [MaxLength(128)]
    public string PreferenceKey { get; set; } = string.Empty;

    public string PreferenceValue { get; set; } = string.Empty;
}
