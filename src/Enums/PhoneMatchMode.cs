/*
 * Phone match modes numbered from 1, so zero names none.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum PhoneMatchMode
{
    Exact = 1,
    EndsWith = 2,
    Contains = 3,
    IndexedSearch = 4
}
