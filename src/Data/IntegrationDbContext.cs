/*
 * Maps the integration module's entities to tables in one database schema through EF Core, and
 * stores the credential columns of TenantIntegration encrypted. OnModelCreating runs when EF Core
 * builds the model. It sets the default schema, then gives each entity its table name, key, unique
 * and lookup indexes, and its parent relationship. Most relationships cascade deletes from a
 * parent row to its child rows; the link to IntegrationDefinition is the one that restricts. The
 * injected encryption service is the only state the mapping uses, and the secret converters call
 * it on each write and read of those columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Service.Base.Security;

namespace CYVITIX.Integration.Core.Data;

/// <summary>
/// Both constructor parameters are captured by the primary constructor; options go to the base
/// DbContext, and secrets is kept for the value converters built in OnModelCreating.
/// </summary>
public class IntegrationDbContext(
    DbContextOptions<IntegrationDbContext> options,
    ISecretFieldEncryption secrets) : DbContext(options)
{
    /// <summary>
    /// Public so other code can name the same schema that HasDefaultSchema applies below.
    /// </summary>
    public const string SchemaName = "integration";

    /// <summary>
    /// The converter lambdas in OnModelCreating close over this field, so they call the encryption
    /// service of this context instance.
    /// </summary>
    private readonly ISecretFieldEncryption _secrets = secrets;

    /// <summary>
    /// Each property calls Set&lt;T&gt;() on every access rather than caching a DbSet instance.
    /// </summary>
    public DbSet<IntegrationDefinition>     IntegrationDefinitions  => Set<IntegrationDefinition>();
    public DbSet<TenantIntegration>         TenantIntegrations      => Set<TenantIntegration>();
    public DbSet<IntegrationPreference>     IntegrationPreferences  => Set<IntegrationPreference>();
    public DbSet<IntegrationEventSubscription> IntegrationEventSubscriptions => Set<IntegrationEventSubscription>();
    public DbSet<CrmObjectMapping>       CrmObjectMappings       => Set<CrmObjectMapping>();
    public DbSet<CrmLookupObjectConfig> CrmLookupObjectConfigs => Set<CrmLookupObjectConfig>();
    public DbSet<CrmLookupFieldConfig>  CrmLookupFieldConfigs  => Set<CrmLookupFieldConfig>();
    public DbSet<CrmActivityConfig>     CrmActivityConfigs     => Set<CrmActivityConfig>();
    public DbSet<CrmFieldMapping>       CrmFieldMappings       => Set<CrmFieldMapping>();
    public DbSet<CrmUserMapping>        CrmUserMappings        => Set<CrmUserMapping>();
    public DbSet<CrmSyncState>          CrmSyncStates          => Set<CrmSyncState>();
    public DbSet<IntegrationJob>        IntegrationJobs        => Set<IntegrationJob>();
    public DbSet<IntegrationJobHistory> IntegrationJobHistories => Set<IntegrationJobHistory>();

    public DbSet<ContactSyncCache> ContactSyncCaches => Set<ContactSyncCache>();

    public DbSet<OAuthStateRecord> OAuthStateRecords => Set<OAuthStateRecord>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Every table configured below is created in this schema, because no ToTable call names
        // another one.
        modelBuilder.HasDefaultSchema(SchemaName);

        modelBuilder.Entity<IntegrationDefinition>(e =>
        {
            e.ToTable("integration_definitions");
            e.HasKey(x => x.Id);
            // Code is both required and unique, so two definitions can never share a code.
            e.HasIndex(x => x.Code).IsUnique();
            e.Property(x => x.Code).IsRequired();
            e.Property(x => x.Name).IsRequired();
        });

        modelBuilder.Entity<TenantIntegration>(e =>
        {
            e.ToTable("tenant_integrations");
            e.HasKey(x => x.Id);

            // Protect every secret column transparently — the entity sees
            // plaintext, the table sees ciphertext.
            var secretConverter = new ValueConverter<string, string>(
                v => _secrets.Protect(v),
                v => _secrets.Unprotect(v));
            // The same converter instance is shared by all five secret properties, so they are all
            // encrypted the same way.
            e.Property(x => x.AccessToken)         .HasConversion(secretConverter);
            e.Property(x => x.RefreshToken)        .HasConversion(secretConverter);
            e.Property(x => x.ApiKey)              .HasConversion(secretConverter);
            e.Property(x => x.WebhookSigningSecret) .HasConversion(secretConverter);
            e.Property(x => x.ClientSecret)        .HasConversion(secretConverter);

            // IsSystem has the CLR default of false, so inserting a row without setting it gives
            // the same value the database default would.
            e.Property(x => x.IsSystem).HasDefaultValue(false);
            // When ProviderSettingsJson is left null on insert, EF Core omits the column and the
            // database fills in an empty JSON object.
            e.Property(x => x.ProviderSettingsJson).HasDefaultValue("{}");

            // Multiple rows per tenant per integration are allowed; at most one per tenant per integration
            // may be IsSystem=false (user-added). System rows live unconditionally.
            e.HasIndex(x => new { x.TenantCode, x.IntegrationDefinitionId })
                .IsUnique()
                .HasFilter("\"IsSystem\" = FALSE")
                .HasDatabaseName("ix_tenant_integrations_one_per_tenant");
            // A non-unique index for queries that filter a tenant's integrations by their Enabled
            // flag.
            e.HasIndex(x => new { x.TenantCode, x.Enabled });

            // Account uniqueness per tenant and provider.
            e.HasIndex(x => new { x.TenantCode, x.Provider, x.ExternalAccountId }).IsUnique();

            // At most one system-owned row per integration code. Non-system rows are
            // excluded from the constraint so a tenant can have many.
            e.HasIndex(x => x.IntegrationCode)
                .IsUnique()
                .HasFilter("\"IsSystem\" = TRUE")
                .HasDatabaseName("ix_tenant_integrations_one_system_per_code");

            // Restrict stops an IntegrationDefinition from being deleted while any tenant
            // integration still points to it. No inverse collection exists on the definition.
            e.HasOne(x => x.IntegrationDefinition)
                .WithMany()
                .HasForeignKey(x => x.IntegrationDefinitionId)
                .OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<IntegrationPreference>(e =>
        {
            e.ToTable("integration_preferences");
            e.HasKey(x => x.Id);
            // Each preference key can appear only once per tenant integration, so writing the same
            // key twice must update the existing row rather than insert a new one.
            e.HasIndex(x => new { x.TenantIntegrationId, x.PreferenceKey })
                .IsUnique();
            e.HasOne(x => x.TenantIntegration)
                .WithMany(x => x.Preferences)
                .HasForeignKey(x => x.TenantIntegrationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<IntegrationEventSubscription>(e =>
        {
            e.ToTable("integration_event_subscriptions");
            e.HasKey(x => x.Id);
            // With a database default of 1, EF Core leaves out an EventVersion of 0, the CLR
            // default, on insert. For example, a subscription saved with EventVersion 0 is stored
            // as 1.
            e.Property(x => x.EventVersion).HasDefaultValue(1);
            e.Property(x => x.PayloadTemplateJson);
            // A tenant integration can hold one subscription per event type.
            e.HasIndex(x => new { x.TenantIntegrationId, x.EventType })
                .IsUnique();
            e.HasOne(x => x.TenantIntegration)
                .WithMany(x => x.EventSubscriptions)
                .HasForeignKey(x => x.TenantIntegrationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CrmObjectMapping>(e =>
        {
            e.ToTable("crm_object_mappings");
            e.HasKey(x => x.Id);
            // Allows one link from a local entity to each remote object type within one
            // integration; a second insert for the same four values fails.
            e.HasIndex(x => new { x.TenantIntegrationId, x.LocalEntityType, x.LocalEntityId, x.RemoteObjectType })
                .IsUnique();
            // A non-unique index for finding a local entity's mappings across all integrations of
            // a tenant.
            e.HasIndex(x => new { x.TenantCode, x.LocalEntityType, x.LocalEntityId });
        });

        modelBuilder.Entity<CrmLookupObjectConfig>(e =>
        {
            e.ToTable("crm_lookup_object_config");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.TenantIntegrationId);
            // The same object name can be configured more than once for an integration only with a
            // different Condition.
            e.HasIndex(x => new { x.TenantIntegrationId, x.ObjectName, x.Condition })
                .IsUnique();
            e.HasOne(x => x.TenantIntegration)
                .WithMany(x => x.LookupObjects)
                .HasForeignKey(x => x.TenantIntegrationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CrmLookupFieldConfig>(e =>
        {
            e.ToTable("crm_lookup_field_config");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.CrmLookupObjectConfigId);
            e.HasIndex(x => new { x.CrmLookupObjectConfigId, x.FieldName })
                .IsUnique();
            // Field configs hang off a lookup object through its PhoneFields collection, so
            // deleting a tenant integration cascades to its lookup objects and from them to these
            // fields.
            e.HasOne(x => x.CrmLookupObjectConfig)
                .WithMany(x => x.PhoneFields)
                .HasForeignKey(x => x.CrmLookupObjectConfigId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CrmActivityConfig>(e =>
        {
            e.ToTable("crm_activity_config");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.TenantIntegrationId);
            // Holds at most one activity config of each Kind per tenant integration.
            e.HasIndex(x => new { x.TenantIntegrationId, x.Kind })
                .IsUnique();
            e.HasOne(x => x.TenantIntegration)
                .WithMany(x => x.ActivityConfigs)
                .HasForeignKey(x => x.TenantIntegrationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CrmFieldMapping>(e =>
        {
            e.ToTable("crm_field_mapping");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.CrmActivityConfigId);
            // Within one activity config, each target field is filled by one mapping only; deletes
            // cascade from the tenant integration through the activity config down to these rows.
            e.HasIndex(x => new { x.CrmActivityConfigId, x.TargetField })
                .IsUnique();
            e.HasOne(x => x.CrmActivityConfig)
                .WithMany(x => x.FieldMappings)
                .HasForeignKey(x => x.CrmActivityConfigId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CrmUserMapping>(e =>
        {
            e.ToTable("crm_user_mapping");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.TenantIntegrationId);
            e.HasIndex(x => x.TenantUserId);
            // Together with the next index this makes user mapping one-to-one inside an
            // integration: a tenant user maps to a single remote user, and a remote user to a
            // single tenant user.
            e.HasIndex(x => new { x.TenantIntegrationId, x.TenantUserId })
                .IsUnique();
            e.HasIndex(x => new { x.TenantIntegrationId, x.RemoteUserId })
                .IsUnique();
            e.HasOne(x => x.TenantIntegration)
                .WithMany(x => x.UserMappings)
                .HasForeignKey(x => x.TenantIntegrationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CrmSyncState>(e =>
        {
            e.ToTable("crm_sync_state");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.TenantIntegrationId);
            // A separate CallId index supports lookups by call across all integrations.
            e.HasIndex(x => x.CallId);
            // One sync state row is kept per call and activity kind within an integration.
            e.HasIndex(x => new { x.TenantIntegrationId, x.CallId, x.ActivityKind })
                .IsUnique();
            e.HasOne(x => x.TenantIntegration)
                .WithMany(x => x.SyncStates)
                .HasForeignKey(x => x.TenantIntegrationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<IntegrationJob>(e =>
        {
            e.ToTable("integration_jobs");
            e.HasKey(x => x.Id);
            // As with subscriptions, an EventVersion of 0 is left out on insert and stored as the
            // database default of 1.
            e.Property(x => x.EventVersion).HasDefaultValue(1);
            // The same event can create only one job per capability per integration, so enqueuing
            // it again fails with a unique violation instead of adding a duplicate job.
            e.HasIndex(x => new { x.TenantIntegrationId, x.EventId, x.Capability }).IsUnique();
            // Ordered with Status first, this index serves queries that pick jobs of one status by
            // their next attempt time.
            e.HasIndex(x => new { x.Status, x.NextAttemptAt });
        });

        modelBuilder.Entity<IntegrationJobHistory>(e =>
        {
            e.ToTable("integration_job_histories");
            e.HasKey(x => x.Id);
            e.HasIndex(x => x.IntegrationJobId);
            // History rows belong to their job and are deleted with it.
            e.HasOne(x => x.IntegrationJob)
                .WithMany(x => x.Histories)
                .HasForeignKey(x => x.IntegrationJobId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ContactSyncCache>(e =>
        {
            e.ToTable("contact_sync_cache");
            e.HasKey(x => x.Id);
            // Keeps one cache entry per lookup hash within an integration.
            e.HasIndex(x => new { x.TenantIntegrationId, x.LookupHash }).IsUnique();
        });

        modelBuilder.Entity<OAuthStateRecord>(e =>
        {
            e.ToTable("oauth_state_records");
            e.HasKey(x => x.Id);
            // Each state value can be stored once, so looking up a record by its state returns at
            // most one row.
            e.HasIndex(x => x.State).IsUnique();
            // A non-unique index for queries that find records by expiry time.
            e.HasIndex(x => x.ExpiresAt);
            // The CodeChallenge property is stored in a column named CodeVerifier, so raw SQL and
            // migrations must use that column name.
            e.Property(x => x.CodeChallenge).HasColumnName("CodeVerifier");
        });
    }
}
