/*
 * Phone normalization strategies; None is zero, so an unset value reads as None.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum PhoneNormalizationStrategy
{
    None = 0,
    DigitsOnly = 1,
    E164 = 2,
    NationalFormat = 3,
    LastNDigits = 4,
    RemoveLeadingZero = 5,
    AddDefaultCountryCode = 6
}
