/*
 * Integration groups, CRM or messaging; an unset value reads as Crm.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum IntegrationCategory
{
    Crm = 0,
    Messaging = 1
}
