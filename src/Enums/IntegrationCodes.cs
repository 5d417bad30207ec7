/*
 * Lowercase, hyphenated strings naming each integration; the adapter and auth factories resolve by
 * such a code, and IntegrationOAuthOptions.Providers is keyed by it.
 */
namespace CYVITIX.Integration.Core.Enums;

/// <summary>Canonical integration codes, one const per integration.</summary>
public static class IntegrationCodes
{
    public const string Salesforce = "salesforce";
    public const string HubSpot = "hubspot";
    public const string GenericWebhook = "generic-webhook";

    public const string Slack = "slack";
    public const string GoogleChat = "google-chat";
    public const string MicrosoftTeams = "microsoft-teams";
}
