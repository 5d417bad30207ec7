using System.Globalization;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Crm;

/// <summary>
/// The vocabulary of values a field mapping can reference, resolved against the
/// <see cref="CallPayload"/> at push time.
/// </summary>
/// <remarks>
/// Only <c>call.*</c> keys are defined, each resolved in <see cref="Resolve"/>.
/// </remarks>
public static class CrmSourceFields
{
    /// <summary>
    /// The key for a field the admin types in themselves. Resolves to the value itself.
    /// </summary>
    public const string Constant = "Constant";

    /// <summary>
    /// Every field a user can build a mapping from, in the order the UI shows them.
    /// </summary>
    public static IReadOnlyList<CrmSourceField> All { get; } = new[]
    {
        new CrmSourceField("call.callid", "Call ID",
            "MibeRex call id. Unique per call.", "3f2a9c1e-…"),
        new CrmSourceField("call.direction", "Direction",
            "Inbound, Outbound or Internal.", "Outbound"),
        new CrmSourceField("call.disposition", "Outcome",
            "How the call ended, as MibeRex records it.", "completed"),
        // The disposition above is free-form text; the package's own picklist only
        // accepts exact labels.
        new CrmSourceField("call.callstatus", "Call status (package picklist)",
            "Completed, No Answer, Busy, Failed, Canceled or Voicemail. " +
            "Matches the package's Call Status picklist.", "Completed"),
        new CrmSourceField("call.durationseconds", "Duration (seconds)",
            "Talk time in seconds.", "125"),
        new CrmSourceField("call.startedat", "Call date",
            "Date the call started (yyyy-MM-dd, UTC).", "2026-11-30"),
        new CrmSourceField("call.startedatdatetime", "Call start time",
            "Date and time the call started (ISO 8601, UTC).", "2026-11-30T10:15:00Z"),
        new CrmSourceField("call.endedatdatetime", "Call end time",
            "Date and time the call ended (ISO 8601, UTC).", "2026-11-30T10:17:05Z"),
        new CrmSourceField("call.customerphone", "Customer phone",
            "The other party's number (from for inbound, to for outbound).", "+447700900123"),
        new CrmSourceField("call.agentphone", "Agent phone",
            "The agent's or company's number.", "+447700900456"),
        new CrmSourceField("call.fromnumber", "From number",
            "Number the call came from.", "+447700900456"),
        new CrmSourceField("call.tonumber", "To number",
            "Number that was called.", "+447700900123"),
        new CrmSourceField("call.contactname", "Contact name",
            "Name of the caller or contact, when known.", "Jane Smith"),
        new CrmSourceField("call.username", "Agent name",
            "MibeRex agent who handled the call.", "Alex Jones"),
        new CrmSourceField("call.useremail", "Agent email",
            "Email of the agent who handled the call.", "alex@example.com"),
        new CrmSourceField("call.userid", "Agent ID",
            "MibeRex user id of the agent.", "a1b2c3…"),
        new CrmSourceField("call.teamid", "Team ID",
            "MibeRex team that handled the call.", "t-123…"),
        // A straight lookup off CallPayload.CallMedium into the package's Call
        // Origin picklist labels.
        new CrmSourceField("call.callorigin", "Call origin (package picklist)",
            "MibeRex, MibeRexSF, RocketCell, RocketCellCompanionApp, RocketVideo. " +
            "Matches the package's Call Origin picklist.", "MibeRexSF"),
        new CrmSourceField("call.callerremoterefid", "Caller CRM id",
            "CRM record id already linked to the caller, when known.", "003…"),
        new CrmSourceField(Constant, "Fixed value", "Always writes the value you type.", "Completed"),
    };

    /// <summary>True if the key is one this codebase can resolve.</summary>
    public static bool IsKnown(string? key)
        => !string.IsNullOrWhiteSpace(key)
           && All.Any(x => string.Equals(x.Key, key.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The value for a <c>Direct</c> mapping's source key, or <c>null</c> when the
    /// key is unknown or the payload has nothing for it.
    /// </summary>
    /// <remarks>
    /// <b>Package-bound keys</b> (<c>call.callstatus</c>, <c>call.callorigin</c>)
    /// resolve to an exact picklist label, or <see langword="null"/> when the
    /// payload has nothing to derive one from.
    /// </remarks>
    public static object? Resolve(string key, CallPayload payload)
    {
        // Normalised once up front because direction, customerphone and agentphone all depend on
        // it; an unrecognised raw direction yields null here.
        var direction = CallDirections.Normalise(payload.Direction);

        // Keys are matched trimmed and case-insensitively, so "Call.Direction " resolves like
        // "call.direction". A null key falls to the default arm and gives null.
        return key?.Trim().ToLowerInvariant() switch
        {
            "call.callid" => payload.CallId,
            "call.direction" => direction,
            "call.status" or "call.disposition" => payload.Disposition,
            "call.callstatus" => ToPackageCallStatus(payload),
            "call.durationseconds" => payload.DurationSeconds,
            "call.startedat" => payload.StartedAt?.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "call.endedat" => payload.EndedAt?.UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "call.startedatdatetime" => payload.StartedAt?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            "call.endedatdatetime" => payload.EndedAt?.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            "call.customerphone" => direction == CallDirections.Outbound ? payload.ToNumber : payload.FromNumber,
            "call.agentphone" => direction == CallDirections.Outbound ? payload.FromNumber : payload.ToNumber,
            "call.fromnumber" => payload.FromNumber,
            "call.tonumber" => payload.ToNumber,
            "call.contactname" or "call.name" => payload.ContactName ?? payload.CallerName,
            "call.username" => payload.UserName,
            "call.useremail" => payload.UserEmail,
            "call.userid" => payload.UserId,
            "call.teamid" => payload.TeamId,
            "call.callorigin" => ToPackageCallOrigin(payload.CallMedium),
            "call.callerremoterefid" => payload.CallerRemoteRefId,
            _ => null,
        };
    }

    /// <summary>
    /// Resolves a bare token like <c>direction</c> or <c>status</c> — the way a
    /// <c>Template</c> mapping writes it — against the same payload. Returns
    /// <see langword="null"/> when the token is one we don't know.
    /// </summary>
    public static string? ResolveToken(string token, CallPayload payload)
    {
        // Bare tokens and their aliases map onto full keys; anything else is prefixed with "call."
        // unless it already has it, so "teamid" and "call.teamid" both reach Resolve as
        // "call.teamid".
        var key = token.Trim().ToLowerInvariant() switch
        {
            "direction" => "call.direction",
            "status" or "disposition" => "call.disposition",
            "contactname" or "name" => "call.contactname",
            "from" or "fromnumber" => "call.fromnumber",
            "to" or "tonumber" => "call.tonumber",
            "callid" => "call.callid",
            "duration" or "durationseconds" => "call.durationseconds",
            "username" or "agent" => "call.username",
            "customerphone" => "call.customerphone",
            var other => other.StartsWith("call.", StringComparison.Ordinal) ? other : "call." + other,
        };

        // Numbers such as duration come back as text here, for example 125 becomes "125"; an
        // unknown token resolves to null.
        return Resolve(key, payload)?.ToString();
    }

    /// <summary>
    /// Derived from the disposition text MibeRex already sends — the payload
    /// has no dedicated "no answer" flag to read, so anything that isn't one of
    /// the voicemail/busy/failed/cancelled/no-answer/in-progress cases falls
    /// through to "Completed". An empty disposition gives <see langword="null"/>.
    /// </summary>
    private static string? ToPackageCallStatus(CallPayload payload)
    {
        // A null disposition is treated as empty, so it returns null below rather than falling
        // through to "Completed".
        var raw = payload.Disposition?.Trim().ToLowerInvariant() ?? string.Empty;
        if (raw.Length == 0) return null;

        // Order matters: the first substring hit wins, so "failed-busy" gives "Busy" because busy
        // is checked before fail.
        if (raw.Contains("voicemail")) return "Voicemail";
        if (raw.Contains("busy")) return "Busy";
        if (raw.Contains("fail")) return "Failed";
        if (raw.Contains("cancel")) return "Canceled";
        if (raw.Contains("missed") || raw.Contains("no-answer") || raw.Contains("noanswer")
            || raw.Contains("abandon")) return "No Answer";
        // Checked last among the special cases, so a disposition mentioning both cancel and
        // progress reads as "Canceled".
        if (raw.Contains("progress")) return "In Progress";
        return "Completed";
    }

    /// <summary>
    /// The exact <c>miberex__CallOrigin__c</c> label for a
    /// <c>CallPayload.CallMedium</c> value, or <see langword="null"/> when the
    /// payload has none. Unrecognised media fall back to "MibeRex".
    /// </summary>
    private static string? ToPackageCallOrigin(string? callMedium)
        => callMedium?.Trim().ToLowerInvariant() switch
        {
            null or "" => null,
            "miberex" or "web" => "MibeRex",
            "miberexsf" or "salesforce" => "MibeRexSF",
            "rocketcell" or "sim" => "RocketCell",
            "phone" or "companionapp" => "RocketCellCompanionApp",
            "rocketvideo" => "RocketVideo",
            "rocketscribe" => "RocketScribe",
            "rocketvoip" or "voip" => "RocketVoip",
            "zoom" => "Zoom",
            "msteams" or "teams" => "MS Teams",
            "whatsapp" => "Whatsapp",
            _ => "MibeRex",
        };
}
