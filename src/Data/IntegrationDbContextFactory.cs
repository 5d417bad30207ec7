/*
 * Builds an IntegrationDbContext for the EF Core design-time tools, using the Npgsql connection
 * string from INTEGRATION_DB, or a local default when it is unset, and an encryption stub that
 * returns every value unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using CYVITIX.Service.Base.Security;

namespace CYVITIX.Integration.Core.Data;

/// <summary>
/// Used by <c>dotnet ef</c> at design time (no host running). Encryption stays a
/// pass-through here — migrations only need the schema, not decryptable values.
/// </summary>
public sealed class IntegrationDbContextFactory : IDesignTimeDbContextFactory<IntegrationDbContext>
{
    public IntegrationDbContext CreateDbContext(string[] args)
    {
        var conn = Environment.GetEnvironmentVariable("INTEGRATION_DB")
                   ?? "Host=localhost;Port=5432;Database=cyvitix;Username=postgres;Password=postgres";

        var options = new DbContextOptionsBuilder<IntegrationDbContext>()
            .UseNpgsql(conn, npgsql =>
            {
                // Keeps the migrations history table in the context's own schema instead of the
                // provider's default schema.
                npgsql.MigrationsHistoryTable("__EFMigrationsHistory", IntegrationDbContext.SchemaName);
                // Migrations are read from and added to the assembly that defines the context.
                npgsql.MigrationsAssembly(typeof(IntegrationDbContext).Assembly.GetName().Name);
            })
            .Options;

        return new IntegrationDbContext(options, new DesignTimeNoEncryption());
    }

    private sealed class DesignTimeNoEncryption : ISecretFieldEncryption
    {
        public string Protect(string plain) => plain;
        public string Unprotect(string value) => value;
        /// <summary>
        /// Reports no value as ciphertext.
        /// </summary>
        public bool IsCiphertextFormat(string value) => false;
    }
}
