using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.DependencyInjection;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace CYVITIX.Integration.Core.Tests;

/// <summary>
/// Builds services as a host does (configuration, logging, AddIntegrationCore) on the PostgreSQL and
/// Redis servers that the README's test command starts; the shared instance migrates a fresh
/// database for this run and drops it at the end.
/// </summary>
public sealed class IntegrationHost : IAsyncLifetime
{
    public const string Server = "Host=localhost;Port=5432;Username=postgres;Password=postgres";

    public string ConnectionString { get; } = NewDatabase();

    public ServiceProvider Services { get; }

    public IntegrationHost() => Services = Build(new() { ["ConnectionStrings:DatabaseConnection"] = ConnectionString });

    public static string NewDatabase() =>
        new NpgsqlConnectionStringBuilder(Server) { Database = "integration_test_" + Guid.NewGuid().ToString("N") }.ConnectionString;

    public static ServiceProvider Build(Dictionary<string, string?> settings, Action<IServiceCollection>? configure = null, ILoggerProvider? logs = null)
    {
        settings.TryAdd("ConnectionStrings:Redis", "localhost:6379");
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging(logging => { if (logs is not null) logging.AddProvider(logs); });
        services.AddIntegrationCore(configuration);
        configure?.Invoke(services);
        return services.BuildServiceProvider();
    }

    public static async Task DropDatabaseAsync(IServiceProvider services)
    {
        await using var scope = services.CreateAsyncScope();
        await scope.ServiceProvider.GetRequiredService<IntegrationDbContext>().Database.EnsureDeletedAsync();
    }

    /// <summary>Saves a new definition of the category and one tenant connection to it.</summary>
    public static async Task<TenantIntegration> AddConnectionAsync(IntegrationDbContext db, string tenantCode,
        IntegrationCategory category = IntegrationCategory.Crm, Action<TenantIntegration>? configure = null)
    {
        var code = "code-" + Guid.NewGuid().ToString("N");
        var connection = new TenantIntegration
        {
            Id = Guid.NewGuid(),
            TenantCode = tenantCode,
            IntegrationCode = code,
            DisplayName = code,
            IntegrationDefinition = new IntegrationDefinition { Id = Guid.NewGuid(), Code = code, Name = code, Category = category },
        };
        configure?.Invoke(connection);
        db.TenantIntegrations.Add(connection);
        await db.SaveChangesAsync();
        return connection;
    }

    public static string NewTenant() => "tenant-" + Guid.NewGuid().ToString("N");

    public AsyncServiceScope Scope() => Services.CreateAsyncScope();

    public Task InitializeAsync() => Services.MigrateIntegrationSchemaAsync();

    public async Task DisposeAsync()
    {
        await DropDatabaseAsync(Services);
        await Services.DisposeAsync();
    }
}

/// <summary>
/// Tests that use the database run one at a time after the shared host has migrated it, so
/// IntegrationDbContext's model, which EF caches once per process, is first built with the
/// encryption AddIntegrationCore registers.
/// </summary>
[CollectionDefinition(Name)]
public sealed class DatabaseCollection : ICollectionFixture<IntegrationHost>
{
    public const string Name = "database";
}

/// <summary>Records what the library logs.</summary>
public sealed class LogCapture : ILoggerProvider, ILogger
{
    public List<(LogLevel Level, string Message)> Entries { get; } = [];

    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        lock (Entries) Entries.Add((logLevel, formatter(state, exception)));
    }

    public void Dispose() { }
}
