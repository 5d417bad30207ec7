// Stand-in for the messaging library's event payloads: CallPayload holds the properties src/ reads;
// the others are named by IIntegrationAdapter only and stay empty.
namespace CYVITIX.Services.Messaging.Integration;

/// <summary>A call event as the platform hands it to integrations.</summary>
public sealed class CallPayload
{
    public string? CallId { get; set; }
    /// <summary>Raw direction, e.g. IncomingCall, OutgoingCall or InternalCall.</summary>
    public string? Direction { get; set; }
    public string? Disposition { get; set; }
    public int? DurationSeconds { get; set; }
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? EndedAt { get; set; }
    public string? FromNumber { get; set; }
    public string? ToNumber { get; set; }
    public string? ContactName { get; set; }
    public string? CallerName { get; set; }
    public string? CallerRemoteRefId { get; set; }
    public string? UserId { get; set; }
    public string? UserName { get; set; }
    public string? UserEmail { get; set; }
    public string? TeamId { get; set; }
    public string? TransferredToTeamId { get; set; }
    /// <summary>Team, Queue or RingGroup when the call was routed to one.</summary>
    public string? RoutingTargetType { get; set; }
    public string? RoutingTargetId { get; set; }
    public string? CallMedium { get; set; }
}

public sealed class ContactPayload { }

public sealed class CompanyPayload { }

public sealed class OpportunityPayload { }

public sealed class RecordingPayload { }

public sealed class TranscriptPayload { }

public sealed class AiSummaryPayload { }

public sealed class BookmarkPayload { }

public sealed class MessagePayload { }

public sealed class DeleteActivityPayload { }
