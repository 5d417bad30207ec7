/*
 * Registers the Integration platform's services, then offers a startup routine that migrates its
 * PostgreSQL schema and rewrites credential columns whose values are not yet in the V1$ envelope
 * format. AddIntegrationCore must run during service setup. MigrateIntegrationSchemaAsync needs
 * the built provider, because it resolves IntegrationDbContext from a fresh async scope.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Integration.Core.Configuration;
using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.Factories;
using CYVITIX.Integration.Core.Security;
using CYVITIX.Integration.Core.Services;
using CYVITIX.Services.Messaging.Extensions;
using CYVITIX.Service.Base.Extensions;

namespace CYVITIX.Integration.Core.DependencyInjection;

/// <summary>
/// Dependency injection registration for the Integration platform.
/// </summary>
public static class IntegrationCoreServiceCollectionExtensions
{
    public static IServiceCollection AddIntegrationCore(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<IntegrationOAuthOptions>(configuration.GetSection(IntegrationOAuthOptions.SectionName));
        services.AddSecretFieldEncryption(configuration);
        services.AddDbContext<IntegrationDbContext>(options =>
        {
            // The lambda runs when a context's options are built, so a missing connection string
            // throws on first resolution, not during registration.
            var connectionString = configuration.GetConnectionString("DatabaseConnection")
                ?? configuration["ConnectionStrings:DatabaseConnection"]
                ?? throw new InvalidOperationException("ConnectionStrings:DatabaseConnection is required for Integration platform");

            options.UseNpgsql(connectionString, npgsql =>
            {
                // Keeps the migrations history table inside the integration schema rather than the
                // default schema.
                npgsql.MigrationsHistoryTable("__EFMigrationsHistory", IntegrationDbContext.SchemaName);
                npgsql.MigrationsAssembly(typeof(IntegrationDbContext).Assembly.GetName().Name);
            });
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddScoped<ICrmObjectMappingService, CrmObjectMappingService>();
        services.AddScoped<IIntegrationRouteCacheWriter, IntegrationRouteCacheWriter>();
        services.AddIntegrationEventPublisher();
        services.AddHttpClient("integration-oauth");
        // Read once at registration; the handler factory captures this value, so later
        // configuration changes are not seen.
        var allowPrivateTargets = configuration.GetValue<bool>(OutboundUrlPolicy.AllowPrivateTargetsConfigKey);
        // Only the webhook client gets the guarded primary handler; the OAuth client keeps the
        // default handler.
        services.AddHttpClient("integration-webhook").ConfigurePrimaryHttpMessageHandler(() => OutboundUrlPolicy.CreateGuardedHandler(allowPrivateTargets));
        services.AddSingleton<IAdapterFactory, AdapterFactory>();
        services.AddSingleton<IAuthHandlerFactory, AuthHandlerFactory>();

        return services;
    }

    /// <summary>
    /// Applies EF migrations and encrypts legacy plaintext credential columns.
    /// </summary>
    public static async Task MigrateIntegrationSchemaAsync(this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        await using var scope = services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
        await db.Database.MigrateAsync(cancellationToken).ConfigureAwait(false);
        await EncryptPlaintextSecretsAsync(db, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Updates rows whose secret columns are not yet in V1$ envelope format.</summary>
    private static async Task EncryptPlaintextSecretsAsync(IntegrationDbContext db, CancellationToken cancellationToken)
    {
        var sql =
            $@"SELECT ""Id"" AS ""Value"" FROM ""integration"".""tenant_integrations"" WHERE " +
            $@"(""AccessToken"" {NotEnvelope("AccessToken")}) OR (""RefreshToken"" {NotEnvelope("RefreshToken")}) OR " +
            $@"(""ApiKey"" {NotEnvelope("ApiKey")}) OR (""WebhookSigningSecret"" {NotEnvelope("WebhookSigningSecret")}) OR " +
            $@"(""ClientSecret"" {NotEnvelope("ClientSecret")})";

        // EF Core maps a scalar raw query from a column named Value, hence the alias in the SQL.
        var ids = await db.Database.SqlQueryRaw<Guid>(sql).ToListAsync(cancellationToken).ConfigureAwait(false);
        // Returning early when no row qualifies skips loading and saving entirely.
        if (ids.Count == 0)
        {
            return;
        }

        var rows = await db.TenantIntegrations.Where(x => ids.Contains(x.Id)).ToListAsync(cancellationToken).ConfigureAwait(false);

        // Marking each non-null secret property modified makes SaveChanges write those columns
        // back even though their values were not changed in memory; without it, change tracking
        // sees nothing and issues no update.
        foreach (var row in rows)
        {
            db.Entry(row).Property(x => x.AccessToken).IsModified = row.AccessToken is not null;
            db.Entry(row).Property(x => x.RefreshToken).IsModified = row.RefreshToken is not null;
            db.Entry(row).Property(x => x.ApiKey).IsModified = row.ApiKey is not null;
            db.Entry(row).Property(x => x.WebhookSigningSecret).IsModified = row.WebhookSigningSecret is not null;
            db.Entry(row).Property(x => x.ClientSecret).IsModified = row.ClientSecret is not null;
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the per-column predicate that follows the quoted column name already in the query.
    /// For example, NotEnvelope("ApiKey") yields IS NOT NULL AND "ApiKey" &lt;&gt; '' AND "ApiKey"
    /// NOT LIKE 'V1$%', so null, empty and already-prefixed values are excluded.
    /// </summary>
    internal static string NotEnvelope(string name)
    {
        return string.Format("IS NOT NULL AND {0} <> '' AND {0} NOT LIKE 'V1$%'", "\"" + name + "\"");
    }
}
