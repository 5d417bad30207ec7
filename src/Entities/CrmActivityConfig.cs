/*
 * Describes how one kind of activity is written to a named remote object for a tenant integration:
 * whether it is enabled, how the owner is picked and its fallback owner id, whether unmatched
 * calls are still written, how any recording is attached, and the field mappings that fill it.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class CrmActivityConfig
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }
    public TenantIntegration TenantIntegration { get; set; } = null!;

    public ActivityKind Kind { get; set; } = ActivityKind.Call;

    [MaxLength(128)]
    public string TargetObjectName { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;
    public OwnerAssignmentMode OwnerMode { get; set; } = OwnerAssignmentMode.MappedAgentElseFallback;

    [MaxLength(256)]
    public string? FallbackRemoteOwnerId { get; set; }

    public bool WriteWhenUnmatched { get; set; } = true;

    public bool AttachRecording { get; set; }
    public RecordingDelivery RecordingDelivery { get; set; }

    public ICollection<CrmFieldMapping> FieldMappings { get; set; } = new List<CrmFieldMapping>();
}
