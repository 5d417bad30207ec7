/*
 * Describes one integration type offered to tenants: its code, name, version, category,
 * authentication type, logo, documentation and website links, and status; tenant integrations
 * refer to it by id.
 */
using System.ComponentModel.DataAnnotations;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Entities;

public class IntegrationDefinition
{
    public Guid Id { get; set; }

    [MaxLength(64)]
    public string Code { get; set; } = string.Empty;

    [MaxLength(128)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Version starts as the string 1.0 rather than empty, unlike the other required strings here.
    /// </summary>
    [MaxLength(32)]
    public string Version { get; set; } = "1.0";

    public IntegrationCategory Category { get; set; }

    [MaxLength(512)]
    public string? LogoUrl { get; set; }

    [MaxLength(2000)]
    public string? Description { get; set; }

    public AuthenticationType AuthenticationType { get; set; }

    [MaxLength(512)]
    public string? DocumentationUrl { get; set; }

    [MaxLength(512)]
    public string? WebsiteUrl { get; set; }

    public IntegrationDefinitionStatus Status { get; set; }
}
