/*
 * Configures one remote object searched for a phone match under a tenant integration: its record
 * kind, name, priority and lookup strategy, whether a match ends the search, which display fields
 * to read as one comma-separated string, an optional extra filter and condition, and the phone
 * fields to search.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Crm;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class CrmLookupObjectConfig
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }
    public TenantIntegration TenantIntegration { get; set; } = null!;

    public CrmRecordKind Kind { get; set; }

    [MaxLength(128)]
    public string ObjectName { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;
    public int Priority { get; set; } = 1;
    public PhoneLookupStrategy Strategy { get; set; } = PhoneLookupStrategy.ProviderIndexedSearch;
    public bool StopOnMatch { get; set; } = true;

    [MaxLength(1000)]
    public string DisplayFieldsCsv { get; set; } = string.Empty;

    public string? AdditionalFilter { get; set; }
    public MappingCondition? Condition { get; set; }

    public ICollection<CrmLookupFieldConfig> PhoneFields { get; set; } = new List<CrmLookupFieldConfig>();
}
