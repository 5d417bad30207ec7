/*
 * Tracks the outcome of pushing one activity for one call to the remote system under a tenant
 * integration: its idempotency key, remote id and URL, status and attempt count, the last error,
 * how the call was resolved to a remote record, and attempt and completion times.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class CrmSyncState
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }
    public TenantIntegration TenantIntegration { get; set; } = null!;

    [MaxLength(128)]
    public string CallId { get; set; } = string.Empty;

    public ActivityKind ActivityKind { get; set; } = ActivityKind.Call;

    [MaxLength(256)]
    public string IdempotencyKey { get; set; } = string.Empty;

    [MaxLength(256)]
    public string? RemoteId { get; set; }

    [MaxLength(2048)]
    public string? RemoteUrl { get; set; }

    public CrmSyncStatus Status { get; set; }

    public int AttemptCount { get; set; }

    public CrmErrorClass LastErrorClass { get; set; }

    [MaxLength(128)]
    public string? LastErrorCode { get; set; }

    public string? LastErrorMessage { get; set; }

    public CrmResolutionStatus ResolutionStatus { get; set; } = CrmResolutionStatus.Skipped;

    [MaxLength(128)]
    public string? MatchedObjectName { get; set; }

    [MaxLength(256)]
    public string? MatchedRecordId { get; set; }

    [MaxLength(128)]
    public string? MatchedField { get; set; }

    /// <summary>
    /// All three times are nullable with no default, so a row that was never attempted carries no
    /// FirstAttemptAt.
    /// </summary>
    public DateTimeOffset? FirstAttemptAt { get; set; }
    public DateTimeOffset? LastAttemptAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
}
