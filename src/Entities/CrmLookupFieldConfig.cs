/*
 * Names one phone field searched on a lookup object config, with its priority, match mode,
 * normalization strategy and whether it is used for lookup; it defaults to priority 1 and exact
 * matching.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class CrmLookupFieldConfig
{
    public Guid Id { get; set; }
    public Guid CrmLookupObjectConfigId { get; set; }
    public CrmLookupObjectConfig CrmLookupObjectConfig { get; set; } = null!;

    [MaxLength(128)]
    public string FieldName { get; set; } = string.Empty;

    public int Priority { get; set; } = 1;
    public PhoneMatchMode MatchMode { get; set; } = PhoneMatchMode.Exact;
    public PhoneNormalizationStrategy Normalization { get; set; }
    public bool UseForLookup { get; set; } = true;
}
