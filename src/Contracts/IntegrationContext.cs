/*
 * Everything an adapter call needs besides its payload: the stored connection and tenant code,
 * which are required, plus event metadata and the connection's settings, activity, lookup and
 * user-mapping configs.
 */
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Contracts;

public sealed class IntegrationContext
{
    public required TenantIntegration Connection { get; init; }
    public required string TenantCode { get; init; }

    public BusinessEventType? EventType { get; init; }
    public int EventVersion { get; init; } = 1;
    /// <summary>
    /// Defaults to the UTC time the context is created unless the caller sets the event time.
    /// </summary>
    public DateTimeOffset OccurredAt { get; init; } = DateTimeOffset.UtcNow;
    public string? EventId { get; init; }

    /// <summary>
    /// The default dictionary ignores key case; a caller-supplied dictionary keeps its own
    /// comparer.
    /// </summary>
    public IReadOnlyDictionary<string, string> Preferences { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The lists default to empty arrays, so loops over them need no null check.
    /// </summary>
    public IReadOnlyList<CrmActivityConfig> ActivityConfigs { get; init; } = Array.Empty<CrmActivityConfig>();
    public IReadOnlyList<CrmLookupObjectConfig> LookupObjects { get; init; } = Array.Empty<CrmLookupObjectConfig>();
    public IReadOnlyList<CrmUserMapping> UserMappings { get; init; } = Array.Empty<CrmUserMapping>();
    public string? PayloadTemplateJson { get; init; }

    public CancellationToken CancellationToken { get; init; }
}
