using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYVITIX.Integration.Core.Tests;

[Collection(DatabaseCollection.Name)]
public sealed class MigrationTests(IntegrationHost host)
{
    /// <summary>The five secret columns as stored in the table.</summary>
    public sealed class StoredSecrets
    {
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public string? ApiKey { get; set; }
        public string? WebhookSigningSecret { get; set; }
        public string? ClientSecret { get; set; }
    }

    internal static Task<StoredSecrets> ReadStoredAsync(IntegrationDbContext db, Guid id) =>
        db.Database.SqlQuery<StoredSecrets>(
            $"""SELECT "AccessToken", "RefreshToken", "ApiKey", "WebhookSigningSecret", "ClientSecret" FROM integration.tenant_integrations WHERE "Id" = {id}""")
            .SingleAsync();

    [Fact]
    public async Task Migrate_builds_the_schema_then_envelopes_plaintext_secrets()
    {
        await using var services = IntegrationHost.Build(new() { ["ConnectionStrings:DatabaseConnection"] = IntegrationHost.NewDatabase() });
        try
        {
            await services.MigrateIntegrationSchemaAsync();
            Guid id;
            await using (var scope = services.CreateAsyncScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
                var tables = await db.Database.SqlQuery<string>(
                    $"SELECT table_name AS \"Value\" FROM information_schema.tables WHERE table_schema = {IntegrationDbContext.SchemaName}").ToListAsync();
                Assert.Equal(16, tables.Count);
                Assert.Contains("__EFMigrationsHistory", tables);

                id = (await IntegrationHost.AddConnectionAsync(db, IntegrationHost.NewTenant())).Id;
                await db.Database.ExecuteSqlAsync(
                    $"""UPDATE integration.tenant_integrations SET "AccessToken" = {"legacy-token"}, "ApiKey" = {""} WHERE "Id" = {id}""");
            }

            await services.MigrateIntegrationSchemaAsync();
            await using (var scope = services.CreateAsyncScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
                var stored = await ReadStoredAsync(db, id);
                Assert.StartsWith("V1$", stored.AccessToken);
                Assert.Equal("", stored.ApiKey);
                Assert.Null(stored.RefreshToken);
                var row = await db.TenantIntegrations.AsNoTracking().SingleAsync(x => x.Id == id);
                Assert.Equal("legacy-token", row.AccessToken);

                await services.MigrateIntegrationSchemaAsync();
                Assert.Equal(stored.AccessToken, (await ReadStoredAsync(db, id)).AccessToken);
            }
        }
        finally
        {
            await IntegrationHost.DropDatabaseAsync(services);
        }
    }

    [Fact]
    public async Task Plaintext_scan_rewrites_only_rows_with_a_non_empty_value_outside_the_envelope()
    {
        await using var scope = host.Scope();
        var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
        var tenant = IntegrationHost.NewTenant();
        var emptyOnly = await IntegrationHost.AddConnectionAsync(db, tenant, configure: x => x.AccessToken = "kept");
        var plain = await IntegrationHost.AddConnectionAsync(db, tenant, configure: x => x.AccessToken = "rewritten");
        await db.Database.ExecuteSqlAsync($"""UPDATE integration.tenant_integrations SET "WebhookSigningSecret" = {""} WHERE "Id" = {emptyOnly.Id}""");
        await db.Database.ExecuteSqlAsync($"""UPDATE integration.tenant_integrations SET "ClientSecret" = {"legacy-secret"} WHERE "Id" = {plain.Id}""");
        var before = await ReadStoredAsync(db, emptyOnly.Id);
        var plainBefore = await ReadStoredAsync(db, plain.Id);

        await host.Services.MigrateIntegrationSchemaAsync();

        var after = await ReadStoredAsync(db, emptyOnly.Id);
        Assert.Equal(before.AccessToken, after.AccessToken);
        Assert.Equal("", after.WebhookSigningSecret);
        var plainAfter = await ReadStoredAsync(db, plain.Id);
        Assert.StartsWith("V1$", plainAfter.ClientSecret);
        Assert.NotEqual(plainBefore.AccessToken, plainAfter.AccessToken);
    }

    [Fact]
    public async Task Design_time_factory_applies_the_initial_migration_from_INTEGRATION_DB()
    {
        // The shared host has built the cached model already, so this context's pass-through
        // encryption never reaches the other tests.
        var previous = Environment.GetEnvironmentVariable("INTEGRATION_DB");
        Environment.SetEnvironmentVariable("INTEGRATION_DB", IntegrationHost.NewDatabase());
        try
        {
            await using var db = new IntegrationDbContextFactory().CreateDbContext([]);
            await db.Database.MigrateAsync();
            Assert.Equal(["20260923143211_InitialIntegrationSchema"], await db.Database.GetAppliedMigrationsAsync());
            await db.Database.EnsureDeletedAsync();
        }
        finally
        {
            Environment.SetEnvironmentVariable("INTEGRATION_DB", previous);
        }
    }
}
