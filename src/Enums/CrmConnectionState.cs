/*
 * Connection health states; an unset value reads as Pending.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum CrmConnectionState
{
    Pending = 0,
    Healthy = 1,
    Degraded = 2,
    AuthRevoked = 3,
    Disabled = 4
}
