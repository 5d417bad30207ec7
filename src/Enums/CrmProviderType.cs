/*
 * CRM vendors, with Unknown as the zero default for unset values.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum CrmProviderType
{
    Unknown = 0,
    Salesforce = 1,
    Dynamics365 = 2,
    HubSpot = 3,
    Zoho = 4,
    Pipedrive = 5
}
