namespace CYVITIX.Integration.Core.Enums;

/// <summary>Who CRM activities are attributed to.</summary>
public enum OwnerAssignmentMode
{
    /// <summary>
    /// Numbering starts at 1, so 0 means unset.
    /// </summary>
    MappedAgent = 1,
    MappedAgentElseFallback = 2,
    ApiUser = 3,
    QueueOrTeam = 4,
    Unassigned = 5
}
