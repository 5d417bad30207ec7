using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Integration.Core.Services;
using CYVITIX.Services.Messaging.Constants;
using CYVITIX.Services.Messaging.Integration;
using CYVITIX.Services.Messaging.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CYVITIX.Integration.Core.Tests;

[Collection(DatabaseCollection.Name)]
public sealed class RouteCacheTests(IntegrationHost host)
{
    private async Task<string[]> RoutesAsync(string tenant) =>
        (await host.Services.GetRequiredService<IRedisMessageClient>().GetDatabase().SetMembersAsync(IntegrationRouteCacheKeys.ForTenant(tenant)))
        .Select(x => x.ToString()).Order(StringComparer.Ordinal).ToArray();

    private static void Subscribe(TenantIntegration connection, BusinessEventType eventType, bool enabled = true) =>
        connection.EventSubscriptions.Add(new IntegrationEventSubscription { EventType = eventType, Enabled = enabled });

    [Fact]
    public async Task Refresh_writes_the_tenants_routed_event_types_with_the_cache_expiry()
    {
        var tenant = IntegrationHost.NewTenant();
        await using var scope = host.Scope();
        var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
        var crm = await IntegrationHost.AddConnectionAsync(db, tenant, IntegrationCategory.Crm, x => Subscribe(x, BusinessEventType.CallEnded));
        await IntegrationHost.AddConnectionAsync(db, tenant, IntegrationCategory.Messaging, x =>
        {
            Subscribe(x, BusinessEventType.CallMissed);
            Subscribe(x, BusinessEventType.AlertReceived, enabled: false);
        });

        await scope.ServiceProvider.GetRequiredService<IIntegrationRouteCacheWriter>().RefreshConnectionAsync(crm.Id);

        Assert.Equal(["CallMissed", "EntityCreated", "__routes__"], await RoutesAsync(tenant));
        var ttl = await host.Services.GetRequiredService<IRedisMessageClient>().GetDatabase().KeyTimeToLiveAsync(IntegrationRouteCacheKeys.ForTenant(tenant));
        Assert.InRange(ttl!.Value, IntegrationRouteCacheKeys.Ttl - TimeSpan.FromMinutes(1), IntegrationRouteCacheKeys.Ttl);
    }

    [Fact]
    public async Task System_and_disabled_connections_route_nothing_and_an_unknown_connection_leaves_the_cache()
    {
        var tenant = IntegrationHost.NewTenant();
        await using var scope = host.Scope();
        var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
        var writer = scope.ServiceProvider.GetRequiredService<IIntegrationRouteCacheWriter>();
        var system = await IntegrationHost.AddConnectionAsync(db, tenant, IntegrationCategory.Messaging, x => { x.IsSystem = true; Subscribe(x, BusinessEventType.MessageReceived); });
        var disabled = await IntegrationHost.AddConnectionAsync(db, tenant, IntegrationCategory.Crm, x => x.Enabled = false);
        var orphan = new TenantIntegration { IntegrationDefinition = null!, EventSubscriptions = system.EventSubscriptions };

        await writer.WriteAsync(tenant, [system, disabled, orphan]);
        Assert.Equal(["__routes__"], await RoutesAsync(tenant));

        await writer.WriteAsync(tenant, [disabled, new TenantIntegration { IntegrationDefinition = system.IntegrationDefinition, EventSubscriptions = system.EventSubscriptions }]);
        await writer.RefreshConnectionAsync(Guid.NewGuid());
        Assert.Equal(["MessageReceived", "__routes__"], await RoutesAsync(tenant));

        await writer.RefreshTenantAsync(tenant);
        Assert.Equal(["__routes__"], await RoutesAsync(tenant));
    }

    [Fact]
    public async Task An_unreachable_Redis_is_logged_not_thrown()
    {
        var logs = new LogCapture();
        await using var services = IntegrationHost.Build(new()
        {
            ["ConnectionStrings:DatabaseConnection"] = host.ConnectionString,
            ["ConnectionStrings:Redis"] = "localhost:1,connectTimeout=500",
        }, logs: logs);
        var tenant = IntegrationHost.NewTenant();
        await using var scope = services.CreateAsyncScope();
        await IntegrationHost.AddConnectionAsync(scope.ServiceProvider.GetRequiredService<IntegrationDbContext>(), tenant);

        await scope.ServiceProvider.GetRequiredService<IIntegrationRouteCacheWriter>().RefreshTenantAsync(tenant);

        Assert.Contains(logs.Entries, x => x.Level == LogLevel.Warning && x.Message == $"Failed to write integration route cache for tenant {tenant}");
    }
}
