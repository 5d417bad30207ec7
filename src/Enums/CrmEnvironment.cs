/*
 * CRM environment kind; an unset value reads as Production.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum CrmEnvironment
{
    Production = 0,
    Sandbox = 1
}
