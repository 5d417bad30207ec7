/*
 * Maps one source value onto a target field of an activity config's remote object, with an
 * optional transformation name and JSON arguments, a constant value, a nullable length cap and a
 * condition; each mapping can be disabled on its own.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Crm;

namespace CYVITIX.Integration.Core.Entities;

public class CrmFieldMapping
{
    public Guid Id { get; set; }
    public Guid CrmActivityConfigId { get; set; }
    public CrmActivityConfig CrmActivityConfig { get; set; } = null!;

    [MaxLength(128)]
    public string TargetField { get; set; } = string.Empty;

    [MaxLength(128)]
    public string SourceField { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public bool SkipIfEmpty { get; set; } = true;

    [MaxLength(64)]
    public string? Transformation { get; set; }

    public string? TransformationArgsJson { get; set; }
    public string? ConstantValue { get; set; }
    public int? MaxLength { get; set; }

    public MappingCondition? Condition { get; set; }
}
