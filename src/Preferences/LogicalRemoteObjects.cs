namespace CYVITIX.Integration.Core.Preferences;

/// <summary>
/// Logical remote-object kinds whose concrete CRM target is chosen per connection via settings
/// (CallActivityObject / ContactObject / CompanyObject / OpportunityObject).
/// </summary>
public static class LogicalRemoteObjects
{
    /// <summary>
    /// Logical names. An adapter maps them to concrete CRM objects using the connection's settings.
    /// </summary>
    public const string Activity = "Activity";
    public const string Contact = "Contact";
    public const string Lead = "Lead";
    public const string Company = "Company";
    public const string Opportunity = "Opportunity";
}
