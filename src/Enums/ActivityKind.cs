/*
 * Activity kinds numbered from 1, so default zero names none.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum ActivityKind
{
    Call = 1,
    Voicemail = 2,
    Sms = 3,
    Note = 4,
    Coaching = 5,
    Bookmark = 6
}
