/*
 * Lifecycle of an integration definition; an unset value reads as ComingSoon.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum IntegrationDefinitionStatus
{
    ComingSoon = 0,
    Available = 1,
    Enabled = 2,
    Deprecated = 3
}
