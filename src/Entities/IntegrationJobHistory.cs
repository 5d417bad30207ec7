/*
 * Records one status entry of an integration job for a given attempt number, with an optional
 * message and JSON detail, stamped with the UTC time of construction.
 */
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class IntegrationJobHistory
{
    public Guid Id { get; set; }
    public Guid IntegrationJobId { get; set; }
    public IntegrationJob IntegrationJob { get; set; } = null!;

    public IntegrationJobStatus Status { get; set; }
    public int AttemptNumber { get; set; }
    public string? Message { get; set; }
    public string? DetailJson { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}
