// Stand-in for the messaging library's BusinessEventType: the members src/ names, nothing more.
namespace CYVITIX.Services.Messaging.Integration;

/// <summary>
/// Business events the platform publishes to integrations. Stored by number in the integration
/// tables, so members are only ever added at the end.
/// </summary>
public enum BusinessEventType
{
    EntityCreated,
    CallStarted,
    CallAnswered,
    CallEnded,
    CallMissed,
    CallVoicemail,
    CallFailed,
    CallTransferred,
    RecordingReady,
    TranscriptAvailable,
    AiSummaryCompleted,
    ContactCreated,
    ContactUpdated,
    BookmarkCreated,
    MessageReceived,
    AlertReceived,
    TransactionReceived,
    CrmSyncCompleted,
    CrmSyncFailed,
}
