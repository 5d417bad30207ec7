/*
 * Decides from a tenant's string-valued preferences whether a call payload is synced and which
 * remote object names it is written to. Call filtering runs in two stages, ID exclusion lists
 * first and then the direction, missed and voicemail switches, and the first stage that objects
 * supplies the skip reason. Object resolution reads a preference that may hold either a logical
 * name or a native one. It maps logical names through a per-provider table and passes anything
 * else through unchanged. The class is static, and nothing in it writes to its tables after they
 * are initialised.
 */
using System.Collections.Generic;
using CYVITIX.Integration.Core.Crm;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Preferences;

/// <summary>
/// Shared tenant preference defaults and provider-aware object resolution.
///
/// Logical object names (<c>Contact</c>, <c>Activity</c>, …) are configurable per tenant;
/// each is mapped per provider to its native object/entity name.
/// </summary>
public static class IntegrationPreferenceResolver
{
    /// <summary>
    /// Defaults applied when no explicit tenant preference has been saved yet.
    /// </summary>
    public static IReadOnlyDictionary<string, string> DefaultPreferences { get; } =
        new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            // Call sync scope (default: inbound + outbound only).
            [IntegrationPreferenceKeys.SyncInboundCalls] = "true",
            [IntegrationPreferenceKeys.SyncOutboundCalls] = "true",
            [IntegrationPreferenceKeys.SyncMissedCalls] = "false",
            [IntegrationPreferenceKeys.SyncVoicemail] = "false",

            // Exclusion filters (ids separated by comma, semicolon or newline).
            [IntegrationPreferenceKeys.ExcludedUserIds] = "",
            [IntegrationPreferenceKeys.ExcludedTeamIds] = "",
            [IntegrationPreferenceKeys.ExcludedQueueIds] = "",
            [IntegrationPreferenceKeys.ExcludedRingGroupIds] = "",

            // Logical object selection (resolved per provider).
            [IntegrationPreferenceKeys.CallActivityObject] = LogicalRemoteObjects.Activity,
            [IntegrationPreferenceKeys.ContactObject] = LogicalRemoteObjects.Contact,
            [IntegrationPreferenceKeys.CompanyObject] = LogicalRemoteObjects.Company,
            [IntegrationPreferenceKeys.OpportunityObject] = LogicalRemoteObjects.Opportunity,

            // Contact resolution.
            [IntegrationPreferenceKeys.AutoCreateContact] = "false",
            [IntegrationPreferenceKeys.AutoCreateCompany] = "false",

            // Payload enrichment.
            [IntegrationPreferenceKeys.SyncRecording] = "false",
            [IntegrationPreferenceKeys.SyncTranscript] = "false",
            [IntegrationPreferenceKeys.SyncAISummary] = "true",
            [IntegrationPreferenceKeys.SyncBookmark] = "true",
            [IntegrationPreferenceKeys.SyncNotes] = "true",
            [IntegrationPreferenceKeys.SyncTags] = "false",
            [IntegrationPreferenceKeys.SyncSMS] = "false",
        };

    // -----------------------------------------------------------------
    // Boolean parsing.
    // -----------------------------------------------------------------

    public static bool IsEnabled(IReadOnlyDictionary<string, string> preferences, string key, bool defaultValue = false)
    {
        // A missing key and a blank value both fall back to defaultValue. The callers below pass
        // the same defaults as DefaultPreferences, for example true for inbound calls and false
        // for voicemail.
        if (!preferences.TryGetValue(key, out var raw) || string.IsNullOrWhiteSpace(raw))
        {
            return defaultValue;
        }

        // Only "true", "1" and "yes", in any case, count as enabled. Any other non-blank text,
        // such as "on" or "false", yields false rather than defaultValue.
        return raw.Equals("true", System.StringComparison.OrdinalIgnoreCase)
            || raw.Equals("1", System.StringComparison.OrdinalIgnoreCase)
            || raw.Equals("yes", System.StringComparison.OrdinalIgnoreCase);
    }

    // -----------------------------------------------------------------
    // Call sync filters.
    // -----------------------------------------------------------------

    public static bool ShouldSyncCall(IReadOnlyDictionary<string, string> preferences, CallPayload payload) =>
        GetCallSkipReason(preferences, payload) is null;

    /// <summary>
    /// Returns null when the call should sync, otherwise a human-readable skip reason.
    /// </summary>
    public static string? GetCallSkipReason(IReadOnlyDictionary<string, string> preferences, CallPayload payload)
    {
        // Exclusion lists are checked before the direction filters, so an excluded agent or team
        // gets its specific reason instead of the generic filter message.
        var exclusion = GetExclusionReason(preferences, payload);
        if (exclusion is not null)
        {
            return exclusion;
        }

        if (!PassesCallFilters(preferences, payload))
        {
            return "Call skipped by sync filters (direction, missed or voicemail)";
        }

        return null;
    }

    public static string? GetExclusionReason(IReadOnlyDictionary<string, string> preferences, CallPayload payload)
    {
        // Checks run in a fixed order and the first match returns. A call whose agent and queue
        // are both excluded therefore reports the agent.
        if (InList(preferences, IntegrationPreferenceKeys.ExcludedUserIds, payload.UserId))
        {
            return "Call skipped: agent is excluded from sync";
        }

        // A team match can come from the owning team, the team the call was transferred to, or a
        // routing target of type Team. All three are looked up in the same team list.
        if (InList(preferences, IntegrationPreferenceKeys.ExcludedTeamIds, payload.TeamId) ||
            InList(preferences, IntegrationPreferenceKeys.ExcludedTeamIds, payload.TransferredToTeamId) ||
            (IsRoutingType(payload, "Team") && InList(preferences, IntegrationPreferenceKeys.ExcludedTeamIds, payload.RoutingTargetId)))
        {
            return "Call skipped: team is excluded from sync";
        }

        // RoutingTargetId is compared only against the list that matches RoutingTargetType. A
        // queue id placed in the team list does not exclude a call routed to that queue.
        if (IsRoutingType(payload, "Queue") && InList(preferences, IntegrationPreferenceKeys.ExcludedQueueIds, payload.RoutingTargetId))
        {
            return "Call skipped: queue is excluded from sync";
        }

        if (IsRoutingType(payload, "RingGroup") && InList(preferences, IntegrationPreferenceKeys.ExcludedRingGroupIds, payload.RoutingTargetId))
        {
            return "Call skipped: ring group is excluded from sync";
        }

        return null;
    }

    public static IReadOnlyList<string> ReadIdList(IReadOnlyDictionary<string, string> preferences, string key)
    {
        // A missing or blank preference gives an empty list, so nothing is excluded.
        if (!preferences.TryGetValue(key, out var raw) || string.IsNullOrWhiteSpace(raw))
        {
            return System.Array.Empty<string>();
        }

        // Entries are trimmed and empty ones dropped. For example, " a, b;;c\r\n" yields a, b and
        // c, with the carriage return removed as whitespace.
        return raw.Split([',', ';', '\n'], System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
    }

    private static bool InList(IReadOnlyDictionary<string, string> preferences, string key, string? id)
    {
        // A null or blank id never matches any list, so calls lacking that field are not excluded
        // by it.
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        // The id is trimmed and compared case-insensitively, matching how list entries are
        // normalised. The preference string is re-split on every call.
        var trimmed = id.Trim();
        foreach (var entry in ReadIdList(preferences, key))
        {
            if (trimmed.Equals(entry, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsRoutingType(CallPayload payload, string type) =>
        string.Equals(payload.RoutingTargetType, type, System.StringComparison.OrdinalIgnoreCase);

    private static bool PassesCallFilters(IReadOnlyDictionary<string, string> preferences, CallPayload payload)
    {
        // A null normalised direction is replaced with empty, so the equality checks below need no
        // null handling.
        var direction = CallDirections.Normalise(payload.Direction) ?? string.Empty;
        var disposition = payload.Disposition?.Trim() ?? string.Empty;
        // Missed status is computed here but consulted only after voicemail, so a zero-duration
        // voicemail is judged by the voicemail switch.
        var isMissed = IsMissedCall(payload);
        var isVoicemail = disposition.Contains("voicemail", System.StringComparison.OrdinalIgnoreCase);

        // Voicemail and missed overrides run first because they can fire on inbound or outbound legs.
        if (isVoicemail)
        {
            // Returning here means the inbound and outbound switches are ignored for voicemail.
            // With no saved value, voicemail is not synced.
            return IsEnabled(preferences, IntegrationPreferenceKeys.SyncVoicemail, defaultValue: false);
        }

        if (isMissed)
        {
            return IsEnabled(preferences, IntegrationPreferenceKeys.SyncMissedCalls, defaultValue: false);
        }

        // Inbound and outbound calls default to synced when their preference is unset.
        if (direction == CallDirections.Inbound)
        {
            return IsEnabled(preferences, IntegrationPreferenceKeys.SyncInboundCalls, defaultValue: true);
        }

        if (direction == CallDirections.Outbound)
        {
            return IsEnabled(preferences, IntegrationPreferenceKeys.SyncOutboundCalls, defaultValue: true);
        }

        // Unknown direction: permit unless both are disabled.
        return IsEnabled(preferences, IntegrationPreferenceKeys.SyncInboundCalls, defaultValue: true)
            || IsEnabled(preferences, IntegrationPreferenceKeys.SyncOutboundCalls, defaultValue: true);
    }

    // -----------------------------------------------------------------
    // Logical object resolution.
    // -----------------------------------------------------------------

    public static string ResolveCallActivityObject(string integrationCode, IReadOnlyDictionary<string, string> preferences) =>
        ResolveObject(integrationCode, preferences, IntegrationPreferenceKeys.CallActivityObject, LogicalRemoteObjects.Activity, d => d.CallActivity);

    public static string ResolveContactObject(string integrationCode, IReadOnlyDictionary<string, string> preferences) =>
        ResolveObject(integrationCode, preferences, IntegrationPreferenceKeys.ContactObject, LogicalRemoteObjects.Contact, d => d.Contact);

    public static string ResolveCompanyObject(string integrationCode, IReadOnlyDictionary<string, string> preferences) =>
        ResolveObject(integrationCode, preferences, IntegrationPreferenceKeys.CompanyObject, LogicalRemoteObjects.Company, d => d.Company);

    public static string ResolveOpportunityObject(string integrationCode, IReadOnlyDictionary<string, string> preferences) =>
        ResolveObject(integrationCode, preferences, IntegrationPreferenceKeys.OpportunityObject, LogicalRemoteObjects.Opportunity, d => d.Opportunity);

    private static string ResolveObject(
        string integrationCode,
        IReadOnlyDictionary<string, string> preferences,
        string preferenceKey,
        string logicalFallback,
        System.Func<ProviderObjectDefaults, string> defaultSelector)
    {
        var defaults = GetDefaults(integrationCode);
        // A blank or missing preference falls back to the logical name, which is then mapped like
        // any saved value. For example, HubSpot with no contact preference gives "contacts".
        var preferred = preferences.TryGetValue(preferenceKey, out var raw) && !string.IsNullOrWhiteSpace(raw)
            ? raw.Trim()
            : logicalFallback;

        return MapLogicalOrPassThrough(preferred, defaults, defaultSelector);
    }

    private static string MapLogicalOrPassThrough(string preferred, ProviderObjectDefaults defaults, System.Func<ProviderObjectDefaults, string> defaultSelector)
    {
        // Any logical name is accepted under any key. A contact preference of "Lead" therefore
        // resolves to the provider's lead object: "contacts" on HubSpot or "Lead" on Salesforce.
        if (preferred.Equals(LogicalRemoteObjects.Activity, System.StringComparison.OrdinalIgnoreCase))
        {
            return defaults.CallActivity;
        }

        if (preferred.Equals(LogicalRemoteObjects.Contact, System.StringComparison.OrdinalIgnoreCase))
        {
            return defaults.Contact;
        }

        if (preferred.Equals(LogicalRemoteObjects.Lead, System.StringComparison.OrdinalIgnoreCase))
        {
            return defaults.Lead;
        }

        if (preferred.Equals(LogicalRemoteObjects.Company, System.StringComparison.OrdinalIgnoreCase))
        {
            return defaults.Company;
        }

        if (preferred.Equals(LogicalRemoteObjects.Opportunity, System.StringComparison.OrdinalIgnoreCase))
        {
            return defaults.Opportunity;
        }

        // Values that are not logical names are treated as native object names and returned
        // trimmed but otherwise unchanged; for example, "Call_Log__c" passes straight through.
        return preferred;
    }

    // -----------------------------------------------------------------
    // Provider defaults.
    // -----------------------------------------------------------------

    private sealed record ProviderObjectDefaults(
        string CallActivity,
        string Contact,
        string Company,
        string Opportunity,
        string Lead);

    /// <summary>
    /// Keys match integration codes case-insensitively. HubSpot maps both Contact and Lead to
    /// "contacts", and Salesforce writes call activity to "Task" and companies to "Account".
    /// </summary>
    private static readonly Dictionary<string, ProviderObjectDefaults> DefaultsByCode = new(System.StringComparer.OrdinalIgnoreCase)
    {
        [IntegrationCodes.Salesforce] = new ProviderObjectDefaults(
            CallActivity: "Task",
            Contact: "Contact",
            Company: "Account",
            Opportunity: "Opportunity",
            Lead: "Lead"),
        [IntegrationCodes.HubSpot] = new ProviderObjectDefaults(
            CallActivity: "calls",
            Contact: "contacts",
            Company: "companies",
            Opportunity: "deals",
            Lead: "contacts"),
        [IntegrationCodes.GenericWebhook] = new ProviderObjectDefaults(
            CallActivity: "CallEvent",
            Contact: "Contact",
            Company: "Company",
            Opportunity: "Opportunity",
            Lead: "Lead"),
    };

    /// <summary>
    /// For a code missing from the table, each logical name maps to itself. The result is the
    /// logical constant in its own casing, not the casing the tenant typed.
    /// </summary>
    private static ProviderObjectDefaults GetDefaults(string integrationCode) =>
        DefaultsByCode.TryGetValue(integrationCode, out var defaults)
            ? defaults
            : new ProviderObjectDefaults(LogicalRemoteObjects.Activity, LogicalRemoteObjects.Contact, LogicalRemoteObjects.Company, LogicalRemoteObjects.Opportunity, LogicalRemoteObjects.Lead); // unknown provider: logical names as-is

    // -----------------------------------------------------------------
    // Missed call heuristics.
    // -----------------------------------------------------------------

    private static bool IsMissedCall(CallPayload payload)
    {
        // A null disposition is treated as empty, so only the duration rule below can mark such a
        // call missed.
        var disposition = payload.Disposition ?? string.Empty;

        // Matching is by case-insensitive substring, so dispositions such as "NO-ANSWER" or
        // "missed_call" also count as missed.
        if (disposition.Contains("missed", System.StringComparison.OrdinalIgnoreCase)
            || disposition.Contains("no-answer", System.StringComparison.OrdinalIgnoreCase)
            || disposition.Contains("noanswer", System.StringComparison.OrdinalIgnoreCase)
            || disposition.Contains("abandoned", System.StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Zero-duration calls are treated as missed.
        return payload.DurationSeconds is 0;
    }
}
