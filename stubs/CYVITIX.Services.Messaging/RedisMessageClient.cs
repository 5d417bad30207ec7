// Stand-in for the messaging library's Redis client: one lazily connected multiplexer.
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;

namespace CYVITIX.Services.Messaging.Services;

/// <summary>Gives access to the platform's Redis server.</summary>
public interface IRedisMessageClient
{
    IDatabase GetDatabase();
}

/// <summary>
/// Connects on first use to the server named by <c>ConnectionStrings:Redis</c>; a failed connect
/// throws to the caller and is tried again on the next call.
/// </summary>
public sealed class RedisMessageClient(IConfiguration configuration) : IRedisMessageClient, IDisposable
{
    private readonly object _gate = new();
    private ConnectionMultiplexer? _connection;

    public IDatabase GetDatabase()
    {
        lock (_gate)
        {
            _connection ??= ConnectionMultiplexer.Connect(configuration.GetConnectionString("Redis")
                ?? throw new InvalidOperationException("ConnectionStrings:Redis is required"));
        }

        return _connection.GetDatabase();
    }

    public void Dispose() => _connection?.Dispose();
}
