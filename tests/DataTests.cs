using CYVITIX.Integration.Core.Crm;
using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Integration.Core.Services;
using CYVITIX.Services.Messaging.Integration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYVITIX.Integration.Core.Tests;

[Collection(DatabaseCollection.Name)]
public sealed class DataTests(IntegrationHost host)
{
    [Fact]
    public async Task Every_set_saves_and_loads_with_secrets_encrypted_only_in_the_table()
    {
        var tenant = IntegrationHost.NewTenant();
        Guid id, jobId;
        await using (var scope = host.Scope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
            var connection = await IntegrationHost.AddConnectionAsync(db, tenant, configure: x =>
            {
                (x.AccessToken, x.RefreshToken, x.ApiKey, x.WebhookSigningSecret, x.ClientSecret) = ("access", "refresh", "key", "signing", "client");
                x.Preferences.Add(new IntegrationPreference { PreferenceKey = "SyncSMS", PreferenceValue = "true" });
                x.EventSubscriptions.Add(new IntegrationEventSubscription { EventType = BusinessEventType.CallEnded });
                x.UserMappings.Add(new CrmUserMapping { TenantUserId = Guid.NewGuid(), RemoteUserId = "005" });
                x.SyncStates.Add(new CrmSyncState { CallId = "call-1", IdempotencyKey = "k" });
                x.ActivityConfigs.Add(new CrmActivityConfig { FieldMappings = { new CrmFieldMapping { TargetField = "Subject", SourceField = "call.direction" } } });
                x.LookupObjects.Add(new CrmLookupObjectConfig { ObjectName = "Contact", PhoneFields = { new CrmLookupFieldConfig { FieldName = "Phone" } } });
            });
            id = connection.Id;
            var job = new IntegrationJob { TenantIntegrationId = id, TenantCode = tenant, EventId = "evt-1", Histories = { new IntegrationJobHistory { Message = "queued" } } };
            db.AddRange(job,
                new CrmObjectMapping { TenantIntegrationId = id, TenantCode = tenant, LocalEntityId = "c1", RemoteObjectId = "00T" },
                new ContactSyncCache { TenantIntegrationId = id, TenantCode = tenant, LookupHash = "h", RemoteContactId = "003" },
                new OAuthStateRecord { State = tenant, TenantCode = tenant, CodeChallenge = "challenge", ExpiresAt = DateTimeOffset.UtcNow });
            await db.SaveChangesAsync();
            jobId = job.Id;

            var stored = await MigrationTests.ReadStoredAsync(db, id);
            Assert.All(new[] { stored.AccessToken, stored.RefreshToken, stored.ApiKey, stored.WebhookSigningSecret, stored.ClientSecret },
                value => Assert.StartsWith("V1$", value));
        }

        await using (var scope = host.Scope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
            var row = await db.TenantIntegrations.Include(x => x.IntegrationDefinition).Include(x => x.Preferences)
                .Include(x => x.EventSubscriptions).Include(x => x.UserMappings).Include(x => x.SyncStates)
                .Include(x => x.ActivityConfigs).ThenInclude(x => x.FieldMappings)
                .Include(x => x.LookupObjects).ThenInclude(x => x.PhoneFields)
                .SingleAsync(x => x.Id == id);
            Assert.Equal(("access", "refresh", "key", "signing", "client"), (row.AccessToken, row.RefreshToken, row.ApiKey, row.WebhookSigningSecret, row.ClientSecret));
            Assert.Equal("{}", row.ProviderSettingsJson);
            Assert.Equal(row.IntegrationCode, row.IntegrationDefinition.Code);
            Assert.Equal("true", Assert.Single(row.Preferences).PreferenceValue);
            Assert.Equal(1, Assert.Single(row.EventSubscriptions).EventVersion);
            Assert.Single(row.UserMappings);
            Assert.Single(row.SyncStates);
            Assert.Single(Assert.Single(row.ActivityConfigs).FieldMappings);
            Assert.Single(Assert.Single(row.LookupObjects).PhoneFields);
            Assert.Single(await db.IntegrationJobs.Include(x => x.Histories).Where(x => x.Id == jobId).SelectMany(x => x.Histories).ToListAsync());
            Assert.Equal("00T", (await db.CrmObjectMappings.SingleAsync(x => x.TenantCode == tenant)).RemoteObjectId);
            Assert.Equal("003", (await db.ContactSyncCaches.SingleAsync(x => x.TenantCode == tenant)).RemoteContactId);
            Assert.Equal("challenge", (await db.OAuthStateRecords.SingleAsync(x => x.State == tenant)).CodeChallenge);
        }
    }

    [Fact]
    public async Task Indexes_allow_one_user_added_row_per_tenant_and_definition_and_one_system_row_per_code()
    {
        var tenant = IntegrationHost.NewTenant();
        TenantIntegration first;
        await using (var scope = host.Scope())
        {
            first = await IntegrationHost.AddConnectionAsync(scope.ServiceProvider.GetRequiredService<IntegrationDbContext>(), tenant);
        }

        TenantIntegration Copy(bool isSystem, string account, string? code = null) => new()
        {
            TenantCode = tenant, IntegrationDefinitionId = first.IntegrationDefinitionId, IntegrationCode = code ?? first.IntegrationCode,
            IsSystem = isSystem, ExternalAccountId = account,
        };

        async Task<bool> SavesAsync(params object[] rows)
        {
            await using var scope = host.Scope();
            var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
            db.AddRange(rows);
            try { await db.SaveChangesAsync(); return true; }
            catch (DbUpdateException) { return false; }
        }

        Assert.False(await SavesAsync(Copy(isSystem: false, "user-2")));
        Assert.True(await SavesAsync(Copy(isSystem: true, "system-1")));
        Assert.False(await SavesAsync(Copy(isSystem: true, "system-2")));
        Assert.False(await SavesAsync(Copy(isSystem: true, "system-1", code: "other-" + tenant)));
        Assert.True(await SavesAsync(Copy(isSystem: true, "system-3", code: "other-" + tenant)));
        Assert.False(await SavesAsync(
            new IntegrationEventSubscription { TenantIntegrationId = first.Id, EventType = BusinessEventType.AlertReceived },
            new IntegrationEventSubscription { TenantIntegrationId = first.Id, EventType = BusinessEventType.AlertReceived }));
    }

    [Fact]
    public async Task Salesforce_defaults_reload_whole_and_deleting_a_connection_removes_its_rows()
    {
        Guid id;
        await using (var scope = host.Scope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
            id = (await IntegrationHost.AddConnectionAsync(db, IntegrationHost.NewTenant(), configure: x =>
            {
                x.ActivityConfigs.Add(SalesforceDefaultConfig.CreateCallActivity(x.Id));
                foreach (var lookup in SalesforceDefaultConfig.CreateLookups(x.Id)) x.LookupObjects.Add(lookup);
                x.Preferences.Add(new IntegrationPreference { PreferenceKey = "SyncSMS", PreferenceValue = "true" });
                x.EventSubscriptions.Add(new IntegrationEventSubscription { EventType = BusinessEventType.CallEnded });
                x.UserMappings.Add(new CrmUserMapping { TenantUserId = Guid.NewGuid(), RemoteUserId = "005" });
                x.SyncStates.Add(new CrmSyncState { CallId = "call-1", IdempotencyKey = "k" });
            })).Id;
        }

        await using (var scope = host.Scope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IntegrationDbContext>();
            var activity = await db.CrmActivityConfigs.Include(x => x.FieldMappings).SingleAsync(x => x.TenantIntegrationId == id);
            var expected = SalesforceDefaultConfig.CreateCallActivity(id);
            Assert.Equal(
                expected.FieldMappings.Select(m => (m.TargetField, m.SourceField, m.ConstantValue, m.TransformationArgsJson, m.MaxLength, m.Condition)).OrderBy(m => m.TargetField),
                activity.FieldMappings.Select(m => (m.TargetField, m.SourceField, m.ConstantValue, m.TransformationArgsJson, m.MaxLength, m.Condition)).OrderBy(m => m.TargetField));
            var lookups = await db.CrmLookupObjectConfigs.Include(x => x.PhoneFields).Where(x => x.TenantIntegrationId == id).ToListAsync();
            Assert.Equal(
                SalesforceDefaultConfig.CreateLookups(id).SelectMany(l => l.PhoneFields.Select(f => (l.ObjectName, l.Condition, l.AdditionalFilter, f.FieldName, f.Priority, f.MatchMode, f.Normalization))).Order(),
                lookups.SelectMany(l => l.PhoneFields.Select(f => (l.ObjectName, l.Condition, l.AdditionalFilter, f.FieldName, f.Priority, f.MatchMode, f.Normalization))).Order());

            await db.TenantIntegrations.Where(x => x.Id == id).ExecuteDeleteAsync();
            var lookupIds = lookups.Select(x => x.Id).ToList();
            Assert.Equal(0, await db.IntegrationPreferences.CountAsync(x => x.TenantIntegrationId == id)
                + await db.IntegrationEventSubscriptions.CountAsync(x => x.TenantIntegrationId == id)
                + await db.CrmUserMappings.CountAsync(x => x.TenantIntegrationId == id)
                + await db.CrmSyncStates.CountAsync(x => x.TenantIntegrationId == id)
                + await db.CrmLookupObjectConfigs.CountAsync(x => x.TenantIntegrationId == id)
                + await db.CrmLookupFieldConfigs.CountAsync(x => lookupIds.Contains(x.CrmLookupObjectConfigId))
                + await db.CrmActivityConfigs.CountAsync(x => x.TenantIntegrationId == id)
                + await db.CrmFieldMappings.CountAsync(x => x.CrmActivityConfigId == activity.Id));
        }
    }

    [Fact]
    public async Task Mapping_service_upserts_one_row_per_key_and_lists_a_tenants_mappings_across_integrations()
    {
        var tenant = IntegrationHost.NewTenant();
        Guid salesforce = Guid.NewGuid(), hubspot = Guid.NewGuid();
        await using (var scope = host.Scope())
        {
            var mappings = scope.ServiceProvider.GetRequiredService<ICrmObjectMappingService>();
            await mappings.UpsertAsync(tenant, salesforce, "salesforce", "Call", "c1", "Task", "00T1", "001A", "{\"v\":1}");
            await mappings.UpsertAsync(tenant, salesforce, "salesforce", "Call", "c1", "Task", "00T2");
            await mappings.UpsertAsync(tenant, hubspot, "hubspot", "Call", "c1", "calls", "h1", "company-1", "{\"v\":2}");
            await mappings.UpsertAsync(tenant, hubspot, "hubspot", "Call", "c1", "calls", "h2", "company-2", "{\"v\":3}");
        }

        await using (var scope = host.Scope())
        {
            var mappings = scope.ServiceProvider.GetRequiredService<ICrmObjectMappingService>();
            var task = await mappings.FindAsync(salesforce, "Call", "c1", "Task");
            Assert.Equal(("00T2", "001A", "{\"v\":1}"), (task!.RemoteObjectId, task.RemoteParentId, task.MetadataJson));
            Assert.Null(await mappings.FindAsync(salesforce, "Call", "c1", "calls"));
            var all = await mappings.ListForLocalEntityAsync(tenant, "Call", "c1");
            Assert.Equal([("Task", "00T2", "001A"), ("calls", "h2", "company-2")],
                all.Select(x => (x.RemoteObjectType, x.RemoteObjectId, x.RemoteParentId)).OrderByDescending(x => x.RemoteObjectType == "Task"));
            Assert.Empty(await mappings.ListForLocalEntityAsync(IntegrationHost.NewTenant(), "Call", "c1"));
        }
    }
}
