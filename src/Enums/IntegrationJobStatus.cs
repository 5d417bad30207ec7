/*
 * Job processing states; an unset value reads as Pending.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum IntegrationJobStatus
{
    Pending = 0,
    Processing = 1,
    Succeeded = 2,
    Failed = 3,
    DeadLetter = 4
}
