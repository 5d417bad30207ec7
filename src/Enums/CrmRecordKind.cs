namespace CYVITIX.Integration.Core.Enums;

/// <summary>A resolved CRM record's kind.</summary>
public enum CrmRecordKind
{
    /// <summary>
    /// Numbering starts at 1, so 0 means unset.
    /// </summary>
    Person = 1,
    Organization = 2,
    Opportunity = 3,
    Other = 4
}
