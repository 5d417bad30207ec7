// Stand-in for the messaging library's registration: nothing in src/ publishes an event, so only
// the Redis client is registered.
using CYVITIX.Services.Messaging.Services;
using Microsoft.Extensions.DependencyInjection;

namespace CYVITIX.Services.Messaging.Extensions;

public static class IntegrationEventPublisherExtensions
{
    /// <summary>Registers the Redis client; it takes IConfiguration from the container.</summary>
    public static IServiceCollection AddIntegrationEventPublisher(this IServiceCollection services)
    {
        services.AddSingleton<IRedisMessageClient, RedisMessageClient>();
        return services;
    }
}
