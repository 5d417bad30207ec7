/*
 * Phone lookup strategies numbered from 1, so zero names none.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum PhoneLookupStrategy
{
    ProviderIndexedSearch = 1,
    ExactFieldMatch = 2,
    PartialFieldMatch = 3,
    NormalizedCustomField = 4,
    Disabled = 5
}
