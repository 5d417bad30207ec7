/*
 * Tenant connection states; an unset value reads as Pending.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum TenantIntegrationStatus
{
    Pending = 0,
    Connected = 1,
    Error = 2,
    Disconnected = 3
}
