/*
 * Failure classes for AdapterResult.ErrorClass; NotSupported results use Configuration, and None
 * is the zero default.
 */
namespace CYVITIX.Integration.Core.Enums;

/// <summary>Classification of a delivery failure.</summary>
public enum CrmErrorClass
{
    None = 0,
    Transient = 1,
    RateLimited = 2,
    AuthExpired = 3,
    AuthRevoked = 4,
    Validation = 5,
    Permission = 6,
    NotFound = 7,
    Configuration = 8,
    Unknown = 9
}
