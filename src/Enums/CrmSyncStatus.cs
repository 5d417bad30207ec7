/*
 * Sync states of a record; an unset value reads as Pending.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum CrmSyncStatus
{
    Pending = 0,
    Written = 1,
    Failed = 2,
    Skipped = 3,
    DeadLettered = 4
}
