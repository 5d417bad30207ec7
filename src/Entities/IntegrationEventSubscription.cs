/*
 * Subscribes a tenant integration to one business event type at a given event version, default 1,
 * with an optional JSON payload template; the subscription can be disabled.
 */
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Entities;

public class IntegrationEventSubscription
{
    public Guid Id { get; set; }
    public Guid TenantIntegrationId { get; set; }
    public TenantIntegration TenantIntegration { get; set; } = null!;

    public BusinessEventType EventType { get; set; }
    public int EventVersion { get; set; } = 1;
    public bool Enabled { get; set; } = true;

    public string? PayloadTemplateJson { get; set; }
}
