/*
 * Queues one business event for delivery through a capability of a tenant integration: it carries
 * the event id, version, time and JSON payload, plus the status, attempt count, next attempt time
 * and last error, and owns a list of history rows.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Entities;

public class IntegrationJob
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }

    [MaxLength(64)]
    public string TenantCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string IntegrationCode { get; set; } = string.Empty;

    public BusinessEventType EventType { get; set; }
    public IntegrationCapabilityType Capability { get; set; }

    [MaxLength(128)]
    public string EventId { get; set; } = string.Empty;

    public int EventVersion { get; set; } = 1;
    public DateTimeOffset OccurredAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Defaults to an empty JSON object rather than an empty string, so an unset payload still
    /// parses as JSON.
    /// </summary>
    public string PayloadJson { get; set; } = "{}";

    public IntegrationJobStatus Status { get; set; }
    public int AttemptCount { get; set; }
    public DateTimeOffset? NextAttemptAt { get; set; }
    public string? LastError { get; set; }

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    public ICollection<IntegrationJobHistory> Histories { get; set; } = new List<IntegrationJobHistory>();
}
