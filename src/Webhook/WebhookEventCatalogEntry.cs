/*
 * Describes one immutable catalog entry: an event type and version, with its payload fields and
 * default JSON template.
 */
using System.Collections.Generic;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Webhook
{
    public sealed class WebhookEventCatalogEntry
    {
        public required BusinessEventType EventType { get; init; }
        /// <summary>
        /// Defaults to 1 when an object initializer omits it.
        /// </summary>
        public int Version { get; init; } = 1;
        public required IReadOnlyList<WebhookPayloadField> Fields { get; init; }
        public required string DefaultPayloadTemplateJson { get; init; }
    }
}
