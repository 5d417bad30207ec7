/*
 * Key names for per-connection settings, grouped as call-direction switches, exclusion lists,
 * target object choices, auto-create switches and content sync switches. They index
 * IntegrationContext.Preferences, whose default dictionary ignores key case.
 */
namespace CYVITIX.Integration.Core.Preferences;

/// <summary>Per-connection setting keys.</summary>
public static class IntegrationPreferenceKeys
{
    public const string SyncInboundCalls = "SyncInboundCalls";
    public const string SyncOutboundCalls = "SyncOutboundCalls";
    public const string SyncMissedCalls = "SyncMissedCalls";
    public const string SyncVoicemail = "SyncVoicemail";

    /// <summary>
    /// Exclusion keys hold their ids as text, since Preferences maps strings to strings.
    /// </summary>
    public const string ExcludedUserIds = "ExcludedUserIds";
    public const string ExcludedTeamIds = "ExcludedTeamIds";
    public const string ExcludedQueueIds = "ExcludedQueueIds";
    public const string ExcludedRingGroupIds = "ExcludedRingGroupIds";

    /// <summary>
    /// Each of these keys names the concrete CRM object for one kind in LogicalRemoteObjects.
    /// </summary>
    public const string CallActivityObject = "CallActivityObject";
    public const string ContactObject = "ContactObject";
    public const string CompanyObject = "CompanyObject";
    public const string OpportunityObject = "OpportunityObject";

    public const string AutoCreateContact = "AutoCreateContact";
    public const string AutoCreateCompany = "AutoCreateCompany";

    public const string SyncRecording = "SyncRecording";
    public const string SyncTranscript = "SyncTranscript";
    /// <summary>
    /// Casing differs from IntegrationCapabilityType (SyncAISummary against SyncAiSummary, SyncSMS
    /// against SyncSms), so a lookup matches only when the dictionary ignores case.
    /// </summary>
    public const string SyncAISummary = "SyncAISummary";
    public const string SyncBookmark = "SyncBookmark";
    public const string SyncNotes = "SyncNotes";
    public const string SyncTags = "SyncTags";
    public const string SyncSMS = "SyncSMS";
}
