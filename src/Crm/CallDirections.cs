namespace CYVITIX.Integration.Core.Crm;

/// <summary>
/// The direction labels Salesforce's standard Task fields use, derived from the
/// raw value MibeRex sends (<c>IncomingCall</c> / <c>OutgoingCall</c> /
/// <c>InternalCall</c>) so a mapping can reference a readable value instead of
/// the payload's own naming.
/// </summary>
public static class CallDirections
{
    /// <summary>
    /// These exact strings are compared against in CrmSourceFields.Resolve to pick the customer and
    /// agent phone, so changing them changes which number is chosen.
    /// </summary>
    public const string Inbound = "Inbound";
    public const string Outbound = "Outbound";
    public const string Internal = "Internal";

    /// <summary>Normalises a raw direction, or <see langword="null"/> if unrecognised.</summary>
    public static string? Normalise(string? direction)
        => direction?.Trim().ToLowerInvariant() switch
        {
            "incomingcall" or "incoming" or "inbound" or "in" => Inbound,
            "outgoingcall" or "outgoing" or "outbound" or "out" => Outbound,
            "internalcall" or "internal" => Internal,
            _ => null,
        };
}
