/*
 * Resolution outcomes numbered from 1, so default zero names none.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum CrmResolutionStatus
{
    Resolved = 1,
    NotFound = 2,
    Ambiguous = 3,
    Skipped = 4,
    Error = 5
}
