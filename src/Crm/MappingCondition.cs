/*
 * Decides when a mapping applies: always, or by package installation state.
 */
namespace CYVITIX.Integration.Core.Crm;

public enum MappingCondition
{
    Always = 0,
    PackageInstalled = 1,
    PackageNotInstalled = 2
}
