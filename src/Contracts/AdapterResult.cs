/*
 * Immutable outcome of one adapter operation, built through four static factories; every property
 * is init-only, so a result is fixed once created and callers read Success first, then Message,
 * ErrorClass or the remote ids.
 */
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Contracts;

public sealed class AdapterResult
{
    public bool Success { get; init; }
    public string? RemoteObjectType { get; init; }
    public string? RemoteObjectId { get; init; }
    public string? RemoteParentId { get; init; }
    public string? Message { get; init; }
    public CrmErrorClass? ErrorClass { get; init; }
    public string? MetadataJson { get; init; }

    public static AdapterResult Ok(string? remoteObjectType = null, string? remoteObjectId = null, string? remoteParentId = null, string? metadataJson = null)
        => new()
        {
            Success = true,
            RemoteObjectType = remoteObjectType,
            RemoteObjectId = remoteObjectId,
            RemoteParentId = remoteParentId,
            MetadataJson = metadataJson
        };

    /// <summary>
    /// Skipped also sets Success to true, so only a non-null Message with no remote ids tells it
    /// apart from an Ok result.
    /// </summary>
    public static AdapterResult Skipped(string reason) => new() { Success = true, Message = reason };

    public static AdapterResult Fail(string message, CrmErrorClass? errorClass = null, string? metadataJson = null)
        => new() { Success = false, Message = message, ErrorClass = errorClass, MetadataJson = metadataJson };

    /// <summary>
    /// Always classes the result as Configuration, which sets it apart from a Fail result whose
    /// errorClass is left null.
    /// </summary>
    public static AdapterResult NotSupported(string capability)
        => new() { Success = false, Message = $"Capability not supported: {capability}", ErrorClass = CrmErrorClass.Configuration };
}
