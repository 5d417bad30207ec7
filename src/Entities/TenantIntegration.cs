/*
 * Represents one tenant's connection to an integration definition, carrying the provider,
 * environment, status and connection state, the credentials and account details used to reach the
 * remote system, health-check results, JSON provider settings, and the preferences, event
 * subscriptions, lookup objects, activity configs, user mappings and sync states that belong to
 * it.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class TenantIntegration
{
    public Guid Id { get; set; }
    public Guid IntegrationDefinitionId { get; set; }
    public IntegrationDefinition IntegrationDefinition { get; set; } = null!;

    [MaxLength(64)]
    public string TenantCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string IntegrationCode { get; set; } = string.Empty;

    [MaxLength(256)]
    public string DisplayName { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public bool IsSystem { get; set; }

    public CrmProviderType Provider { get; set; }
    public CrmEnvironment Environment { get; set; }
    public TenantIntegrationStatus Status { get; set; }

    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    public string? ApiKey { get; set; }

    public string? WebhookSigningSecret { get; set; }

    [MaxLength(256)]
    public string? ClientId { get; set; }

    public string? ClientSecret { get; set; }

    public string? InstanceUrl { get; set; }

    public string? ExternalAccountId { get; set; }

    [MaxLength(256)]
    public string? ExternalAccountName { get; set; }

    [MaxLength(32)]
    public string? ApiVersion { get; set; }

    /// <summary>
    /// Capped at two characters, enough for a two-letter country code.
    /// </summary>
    [MaxLength(2)]
    public string? DefaultCountryCode { get; set; }

    [MaxLength(2048)]
    public string? CredentialReference { get; set; }

    public CrmConnectionState ConnectionState { get; set; }
    public DateTimeOffset? LastHealthCheckAt { get; set; }
    public string? LastHealthError { get; set; }
    public string? ProviderMetadataJson { get; set; }
    /// <summary>
    /// Defaults to an empty JSON object, unlike the nullable ProviderMetadataJson, so unset
    /// settings still parse as JSON.
    /// </summary>
    public string ProviderSettingsJson { get; set; } = "{}";

    /// <summary>
    /// Both timestamps default to the UTC time of construction.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Each collection starts as an empty list, so children can be added to a new instance without
    /// a null check.
    /// </summary>
    public ICollection<IntegrationPreference> Preferences { get; set; } = new List<IntegrationPreference>();
    public ICollection<IntegrationEventSubscription> EventSubscriptions { get; set; } = new List<IntegrationEventSubscription>();
    public ICollection<CrmLookupObjectConfig> LookupObjects { get; set; } = new List<CrmLookupObjectConfig>();
    public ICollection<CrmActivityConfig> ActivityConfigs { get; set; } = new List<CrmActivityConfig>();
    public ICollection<CrmUserMapping> UserMappings { get; set; } = new List<CrmUserMapping>();
    public ICollection<CrmSyncState> SyncStates { get; set; } = new List<CrmSyncState>();
}
