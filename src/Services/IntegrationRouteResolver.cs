/*
 * Decides which business event types a connection forwards and collects them across many
 * connections. System or disabled connections route nothing. Otherwise the decision depends on the
 * category of the integration definition.
 */
using System.Collections.Generic;
using System.Linq;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Services;

public static class IntegrationRouteResolver
{
    public static bool Routes(TenantIntegration connection, BusinessEventType eventType)
    {
        if (connection.IsSystem || !connection.Enabled)
        {
            return false;
        }

        // CRM connections route only entity creation, whatever their subscriptions say. A
        // connection with no definition falls through to the false below.
        if (connection.IntegrationDefinition?.Category == IntegrationCategory.Crm)
        {
            return eventType == BusinessEventType.EntityCreated;
        }

        if (connection.IntegrationDefinition?.Category != IntegrationCategory.Messaging)
        {
            return false;
        }

        // Messaging connections route a type only if an enabled subscription names it.
        return connection.EventSubscriptions.Any(x => x.Enabled && x.EventType == eventType);
    }

    public static IReadOnlyCollection<BusinessEventType> RoutedEventTypes(IEnumerable<TenantIntegration> connections)
    {
        var types = new HashSet<BusinessEventType>();

        foreach (var connection in connections)
        {
            // Every enum value is tested against every connection. The set drops duplicates when
            // several connections route the same type.
            foreach (BusinessEventType eventType in System.Enum.GetValues<BusinessEventType>())
            {
                if (Routes(connection, eventType))
                {
                    types.Add(eventType);
                }
            }
        }

        return types;
    }
}
