/*
 * Builds a fixed in-memory catalog that describes the outgoing webhook payload for each business
 * event type, and supplies each entry's default payload template. At type initialization,
 * BuildEntries creates one entry per event type. Each entry pairs a field list (shared envelope
 * selectors plus event-specific data selectors) with a compact JSON template whose property values
 * are selector strings. Lookups go through a dictionary keyed by event type and version, and
 * GetRequired and ResolveTemplateJson add a throwing lookup and a caller-override rule on top of
 * TryGet. The catalog is built once, and no member here changes it afterwards.
 */
using System.Text.Json;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Webhook;

/// <summary>
/// Being static, the catalog is one process-wide instance shared by every caller.
/// </summary>
public static class WebhookEventPayloadCatalog
{
    /// <summary>
    /// Every entry built here is stamped with this version, so a lookup with any other version
    /// misses.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>
    /// Built once during static initialization. ToDictionary throws on a duplicate (event type,
    /// version) pair, so listing the same event type twice in BuildEntries makes the type fail to
    /// initialize and leaves every member of the class unusable.
    /// </summary>
    private static readonly IReadOnlyDictionary<(BusinessEventType EventType, int Version), WebhookEventCatalogEntry> Entries =
        BuildEntries().ToDictionary(x => (x.EventType, x.Version));

    /// <summary>
    /// Builds a new list on each access, ordered by the enum's underlying value rather than by the
    /// order entries were added; callers can modify the returned list without affecting the
    /// catalog.
    /// </summary>
    public static IReadOnlyList<WebhookEventCatalogEntry> All =>
        Entries.Values.OrderBy(x => x.EventType).ToList();

    /// <summary>
    /// On a miss, entry is left at its default (null) despite the non-nullable annotation, so
    /// callers must check the return value before touching entry.
    /// </summary>
    public static bool TryGet(BusinessEventType eventType, int version, out WebhookEventCatalogEntry entry) =>
        Entries.TryGetValue((eventType, version), out entry!);

    /// <summary>
    /// Version defaults to CurrentVersion, so GetRequired(CallEnded) looks up (CallEnded, 1). An
    /// unknown pair throws InvalidOperationException naming both parts instead of returning null.
    /// </summary>
    public static WebhookEventCatalogEntry GetRequired(BusinessEventType eventType, int version = CurrentVersion)
    {
        if (!TryGet(eventType, version, out var entry))
            throw new InvalidOperationException($"No webhook payload catalog for {eventType} version {version}.");
        return entry;
    }

    /// <summary>
    /// A caller-supplied template wins whenever it contains any non-whitespace character, and it is
    /// returned untouched, without JSON parsing or checks against the catalog's fields. Null, empty
    /// or whitespace-only input such as "  " falls back to the catalog default, and only that path
    /// can throw for an unregistered event type or version.
    /// </summary>
    public static string ResolveTemplateJson(BusinessEventType eventType, int version, string? overrideTemplateJson)
    {
        if (!string.IsNullOrWhiteSpace(overrideTemplateJson))
            return overrideTemplateJson;
        return GetRequired(eventType, version).DefaultPayloadTemplateJson;
    }

    /// <summary>
    /// The field list for each data section is built once here and reused across entries; each
    /// entry still gets its own list because every Concat is followed by ToList.
    /// </summary>
    private static List<WebhookEventCatalogEntry> BuildEntries()
    {
        var envelope = EnvelopeFields();
        var callData = CallDataFields();
        // Recording, transcript, AI summary and bookmark data get the three agent selectors
        // appended. Call data already lists userId, userName and userEmail itself, while contact,
        // message and CRM sync data carry no agent fields.
        var recordingData = RecordingDataFields().Concat(AgentFields()).ToList();
        var transcriptData = TranscriptDataFields().Concat(AgentFields()).ToList();
        var aiData = AiSummaryDataFields().Concat(AgentFields()).ToList();
        var contactData = ContactDataFields();
        var bookmarkData = BookmarkDataFields().Concat(AgentFields()).ToList();
        var messageData = MessageDataFields();
        var crmSyncData = CrmSyncResultDataFields();

        var list = new List<WebhookEventCatalogEntry>();

        // The seven call lifecycle events share the same field set and the same template text;
        // CallDefaultTemplate is serialized again for each of them.
        foreach (var eventType in new[]
                 {
                     BusinessEventType.CallStarted,
                     BusinessEventType.CallAnswered,
                     BusinessEventType.CallEnded,
                     BusinessEventType.CallMissed,
                     BusinessEventType.CallVoicemail,
                     BusinessEventType.CallFailed,
                     BusinessEventType.CallTransferred
                 })
        {
            list.Add(Create(eventType, envelope.Concat(callData).ToList(), CallDefaultTemplate()));
        }

        list.Add(Create(BusinessEventType.RecordingReady, envelope.Concat(recordingData).ToList(), RecordingDefaultTemplate()));
        list.Add(Create(BusinessEventType.TranscriptAvailable, envelope.Concat(transcriptData).ToList(), TranscriptDefaultTemplate()));
        list.Add(Create(BusinessEventType.AiSummaryCompleted, envelope.Concat(aiData).ToList(), AiSummaryDefaultTemplate()));
        list.Add(Create(BusinessEventType.ContactCreated, envelope.Concat(contactData).ToList(), ContactDefaultTemplate()));
        list.Add(Create(BusinessEventType.ContactUpdated, envelope.Concat(contactData).ToList(), ContactDefaultTemplate()));
        list.Add(Create(BusinessEventType.BookmarkCreated, envelope.Concat(bookmarkData).ToList(), BookmarkDefaultTemplate()));

        // Message, alert and transaction events share identical data selectors and one template,
        // so a field such as alertType or severity is described for all three event types alike.
        list.Add(Create(BusinessEventType.MessageReceived, envelope.Concat(messageData).ToList(), MessageDefaultTemplate()));
        list.Add(Create(BusinessEventType.AlertReceived, envelope.Concat(messageData).ToList(), MessageDefaultTemplate()));
        list.Add(Create(BusinessEventType.TransactionReceived, envelope.Concat(messageData).ToList(), MessageDefaultTemplate()));

        // Completed and failed CRM syncs use one field set, so errorCode and errorMessage are
        // listed for both even though their descriptions mark them as present only on failure.
        list.Add(Create(BusinessEventType.CrmSyncCompleted, envelope.Concat(crmSyncData).ToList(), CrmSyncResultDefaultTemplate()));
        list.Add(Create(BusinessEventType.CrmSyncFailed, envelope.Concat(crmSyncData).ToList(), CrmSyncResultDefaultTemplate()));

        return list;
    }

    /// <summary>
    /// Stamps every entry with CurrentVersion; version is not a parameter, so Create cannot
    /// register an entry under any other version.
    /// </summary>
    private static WebhookEventCatalogEntry Create(
        BusinessEventType eventType,
        IReadOnlyList<WebhookPayloadField> fields,
        string defaultTemplateJson) =>
        new()
        {
            EventType = eventType,
            Version = CurrentVersion,
            Fields = fields,
            DefaultPayloadTemplateJson = defaultTemplateJson
        };

    /// <summary>
    /// Envelope selectors sit at the payload root (for example $.eventId), while event-specific
    /// selectors live under $.data. These four are prepended to every entry's field list.
    /// </summary>
    private static List<WebhookPayloadField> EnvelopeFields() =>
    [
        Field("$.eventId", "Event Id", "Canonical event identifier", "string"),
        Field("$.eventType", "Event Type", "Business event type name", "string"),
        Field("$.occurredAt", "Occurred At", "When the business event occurred (UTC)", "datetime"),
        Field("$.tenantId", "Tenant Id", "Tenant code that owns the event", "string")
    ];

    /// <summary>
    /// Unlike the other data sections, call data lists the agent fields inline, and here userId
    /// carries no description, unlike the one AgentFields gives it.
    /// </summary>
    private static List<WebhookPayloadField> CallDataFields() =>
    [
        Field("$.data.callId", "Call Id"),
        Field("$.data.direction", "Direction"),
        Field("$.data.fromNumber", "From Number"),
        Field("$.data.toNumber", "To Number"),
        Field("$.data.disposition", "Disposition / Status"),
        Field("$.data.durationSeconds", "Duration Seconds", valueType: "number"),
        Field("$.data.startedAt", "Started At", valueType: "datetime"),
        Field("$.data.endedAt", "Ended At", valueType: "datetime"),
        Field("$.data.contactName", "Contact Name", "Caller / party display name"),
        Field("$.data.contactEmail", "Contact Email", "Caller / party email"),
        Field("$.data.callerName", "Caller Name", "Caller / party display name"),
        Field("$.data.callerRemoteRefId", "Caller Remote Ref Id", "Caller CRM id when the party has one"),
        Field("$.data.userId", "Agent / User Id"),
        Field("$.data.userName", "User Name", "Agent display name"),
        Field("$.data.userEmail", "User Email", "Agent email")
    ];

    private static List<WebhookPayloadField> AgentFields() =>
    [
        Field("$.data.userId", "Agent / User Id", "User who handled the call"),
        Field("$.data.userName", "User Name", "Agent display name"),
        Field("$.data.userEmail", "User Email", "Agent email")
    ];

    private static List<WebhookPayloadField> RecordingDataFields() =>
    [
        Field("$.data.callId", "Call Id"),
        Field("$.data.recordingUrl", "Recording Url"),
        Field("$.data.contentType", "Content Type"),
        Field("$.data.fileSizeBytes", "File Size Bytes", "Recording blob size in bytes", "number")
    ];

    private static List<WebhookPayloadField> TranscriptDataFields() =>
    [
        Field("$.data.callId", "Call Id"),
        Field("$.data.transcriptText", "Transcript Text"),
        Field("$.data.wordCount", "Word Count", "Transcript word count", "number"),
        Field("$.data.transcriptionLanguage", "Transcription Language", "BCP-47 / locale"),
        Field("$.data.transcriptionModel", "Transcription Model", "STT model or deployment id"),
        Field("$.data.transcriptionEngine", "Transcription Engine", "Provider engine id")
    ];

    private static List<WebhookPayloadField> AiSummaryDataFields() =>
    [
        Field("$.data.callId", "Call Id"),
        Field("$.data.summaryText", "Summary Text"),
        Field("$.data.inputTokens", "Input Tokens", "Prompt / request tokens", "number"),
        Field("$.data.outputTokens", "Output Tokens", "Completion / response tokens", "number"),
        Field("$.data.totalTokens", "Total Tokens", "Total tokens when reported", "number"),
        Field("$.data.model", "Model", "AI model or deployment id")
    ];

    private static List<WebhookPayloadField> ContactDataFields() =>
    [
        Field("$.data.contactId", "Contact Id"),
        Field("$.data.firstName", "First Name"),
        Field("$.data.lastName", "Last Name"),
        Field("$.data.email", "Email"),
        Field("$.data.phone", "Phone")
    ];

    /// <summary>
    /// $.data.occurredAt is the bookmark's own timestamp and a different selector from the
    /// envelope's $.occurredAt, so bookmark entries list both.
    /// </summary>
    private static List<WebhookPayloadField> BookmarkDataFields() =>
    [
        Field("$.data.callId", "Call Id"),
        Field("$.data.bookmarkEventId", "Bookmark Event Id"),
        Field("$.data.bookmarkRuleId", "Bookmark Rule Id"),
        Field("$.data.bookmarkType", "Bookmark Type"),
        Field("$.data.category", "Category"),
        Field("$.data.label", "Label"),
        Field("$.data.occurredAt", "Bookmark Occurred At", valueType: "datetime")
    ];

    /// <summary>
    /// relatedRecords is the only field in the catalog typed "array"; all ids and error fields here
    /// default to "string".
    /// </summary>
    private static List<WebhookPayloadField> CrmSyncResultDataFields() =>
    [
        Field("$.data.callId", "Call Id", "Local call identifier"),
        Field("$.data.crmProvider", "CRM Provider", "e.g. Salesforce"),
        Field("$.data.objectType", "Object Type", "Remote CRM object type, e.g. Task"),
        Field("$.data.taskId", "Task Id", "CRM task id created for the call"),
        Field("$.data.remoteObjectId", "Remote Object Id", "Primary CRM record id (same as task id for a Task)"),
        Field("$.data.relatedRecords", "Related Records", "Related-object ids written on the task (WhoId, WhatId, owner)", "array"),
        Field("$.data.errorCode", "Error Code", "Present when sync failed"),
        Field("$.data.errorMessage", "Error Message", "Present when sync failed"),
        Field("$.data.syncedAt", "Synced At", "When sync completed (UTC)", "datetime")
    ];

    /// <summary>
    /// isSystem is the only field in the catalog typed "boolean".
    /// </summary>
    private static List<WebhookPayloadField> MessageDataFields() =>
    [
        Field("$.data.text", "Text"),
        Field("$.data.title", "Title"),
        Field("$.data.channel", "Channel"),
        Field("$.data.alertType", "Alert Type"),
        Field("$.data.severity", "Severity"),
        Field("$.data.sourceTenantCode", "Source Tenant Code"),
        Field("$.data.isSystem", "Is System", valueType: "boolean")
    ];

    /// <summary>
    /// Omitted arguments give a null description and the "string" value type. Selector and label
    /// are stored exactly as given, with no check that the selector is well formed.
    /// </summary>
    private static WebhookPayloadField Field(
        string selector,
        string label,
        string? description = null,
        string valueType = "string") =>
        new()
        {
            Selector = selector,
            Label = label,
            Description = description,
            ValueType = valueType
        };

    /// <summary>
    /// Each template maps an output property name to the selector that names its source value, and
    /// it serializes to text such as {"callId":"$.data.callId","direction":"$.data.direction",...}.
    /// No default template references the envelope selectors such as $.eventId; only the data
    /// fields are mapped.
    /// </summary>
    private static string CallDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["callId"] = "$.data.callId",
            ["direction"] = "$.data.direction",
            ["fromNumber"] = "$.data.fromNumber",
            ["toNumber"] = "$.data.toNumber",
            ["disposition"] = "$.data.disposition",
            ["durationSeconds"] = "$.data.durationSeconds",
            ["startedAt"] = "$.data.startedAt",
            ["endedAt"] = "$.data.endedAt",
            ["contactName"] = "$.data.contactName",
            ["contactEmail"] = "$.data.contactEmail",
            ["callerName"] = "$.data.callerName",
            ["callerRemoteRefId"] = "$.data.callerRemoteRefId",
            ["userId"] = "$.data.userId",
            ["userName"] = "$.data.userName",
            ["userEmail"] = "$.data.userEmail"
        });

    /// <summary>
    /// Carries one property per recording field plus the three agent selectors, matching the field
    /// list built for RecordingReady.
    /// </summary>
    private static string RecordingDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["callId"] = "$.data.callId",
            ["recordingUrl"] = "$.data.recordingUrl",
            ["contentType"] = "$.data.contentType",
            ["fileSizeBytes"] = "$.data.fileSizeBytes",
            ["userId"] = "$.data.userId",
            ["userName"] = "$.data.userName",
            ["userEmail"] = "$.data.userEmail"
        });

    private static string TranscriptDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["callId"] = "$.data.callId",
            ["transcriptText"] = "$.data.transcriptText",
            ["wordCount"] = "$.data.wordCount",
            ["transcriptionLanguage"] = "$.data.transcriptionLanguage",
            ["transcriptionModel"] = "$.data.transcriptionModel",
            ["transcriptionEngine"] = "$.data.transcriptionEngine",
            ["userId"] = "$.data.userId",
            ["userName"] = "$.data.userName",
            ["userEmail"] = "$.data.userEmail"
        });

    private static string AiSummaryDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["callId"] = "$.data.callId",
            ["summaryText"] = "$.data.summaryText",
            ["inputTokens"] = "$.data.inputTokens",
            ["outputTokens"] = "$.data.outputTokens",
            ["totalTokens"] = "$.data.totalTokens",
            ["model"] = "$.data.model",
            ["userId"] = "$.data.userId",
            ["userName"] = "$.data.userName",
            ["userEmail"] = "$.data.userEmail"
        });

    private static string ContactDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["contactId"] = "$.data.contactId",
            ["firstName"] = "$.data.firstName",
            ["lastName"] = "$.data.lastName",
            ["email"] = "$.data.email",
            ["phone"] = "$.data.phone"
        });

    private static string BookmarkDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["callId"] = "$.data.callId",
            ["bookmarkEventId"] = "$.data.bookmarkEventId",
            ["bookmarkRuleId"] = "$.data.bookmarkRuleId",
            ["bookmarkType"] = "$.data.bookmarkType",
            ["category"] = "$.data.category",
            ["label"] = "$.data.label",
            ["occurredAt"] = "$.data.occurredAt",
            ["userId"] = "$.data.userId",
            ["userName"] = "$.data.userName",
            ["userEmail"] = "$.data.userEmail"
        });

    /// <summary>
    /// Shared by completed and failed syncs, so the default payload always maps errorCode and
    /// errorMessage even when a successful sync has no value for them.
    /// </summary>
    private static string CrmSyncResultDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["callId"] = "$.data.callId",
            ["crmProvider"] = "$.data.crmProvider",
            ["objectType"] = "$.data.objectType",
            ["taskId"] = "$.data.taskId",
            ["remoteObjectId"] = "$.data.remoteObjectId",
            ["relatedRecords"] = "$.data.relatedRecords",
            ["errorCode"] = "$.data.errorCode",
            ["errorMessage"] = "$.data.errorMessage",
            ["syncedAt"] = "$.data.syncedAt"
        });

    private static string MessageDefaultTemplate() =>
        Compact(new Dictionary<string, object?>
        {
            ["text"] = "$.data.text",
            ["title"] = "$.data.title",
            ["channel"] = "$.data.channel",
            ["alertType"] = "$.data.alertType",
            ["severity"] = "$.data.severity",
            ["sourceTenantCode"] = "$.data.sourceTenantCode",
            ["isSystem"] = "$.data.isSystem"
        });

    /// <summary>
    /// Serializes with WriteIndented off, which gives single-line JSON. No naming policy is set, so
    /// dictionary keys keep their exact spelling, for example "callerRemoteRefId".
    /// </summary>
    private static string Compact(object value) =>
        JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = false });
}

/// <summary>
/// Describes one selectable value in a webhook payload: a selector path into the event, a display
/// label, an optional description and a type tag.
/// </summary>
public sealed class WebhookPayloadField
{
    public required string Selector { get; init; }
    public required string Label { get; init; }
    public string? Description { get; init; }
    /// <summary>
    /// The values used in this catalog are "string", "number", "datetime", "boolean" and "array";
    /// "string" also applies when a field sets none.
    /// </summary>
    public string ValueType { get; init; } = "string";
}
