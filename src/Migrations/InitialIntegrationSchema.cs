/*
 * Sets up a PostgreSQL "integration" schema and its tables. The tables hold integration
 * definitions and per-tenant integration rows with their credentials and settings. They also hold
 * CRM activity and lookup configuration, sync and mapping state, queued jobs with their history,
 * and OAuth state records. Up creates the schema, then each table after any table its foreign key
 * points at, and adds the indexes only once all tables exist. Most data rules live in those
 * indexes, including the unique and filtered unique ones. Down drops the same fifteen tables with
 * dependents first, because PostgreSQL refuses to drop a table that a foreign key still
 * references.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using CYVITIX.Integration.Core.Data;

#nullable disable

namespace CYVITIX.Integration.Core.Migrations
{
    /// <inheritdoc />
    public partial class InitialIntegrationSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every later table and index names this schema, so it has to exist before the first
            // CreateTable runs. Down drops only tables and leaves the schema in place.
            migrationBuilder.EnsureSchema(
                name: "integration");

            // contact_sync_cache stores a remote contact id and an optional company id per
            // LookupHash, with LastSyncedAt. TenantIntegrationId has no foreign key, so values are
            // not checked against tenant_integrations, and rows stay when that row is deleted. A
            // LookupHash longer than 128 characters makes PostgreSQL raise an error rather than
            // truncate.
            migrationBuilder.CreateTable(
                name: "contact_sync_cache",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    LookupHash = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    RemoteContactId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    RemoteCompanyId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    MetadataJson = table.Column<string>(type: "text", nullable: true),
                    LastSyncedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Id has no database default here or in any table below, so each insert must
                    // supply the Guid itself.
                    table.PrimaryKey("PK_contact_sync_cache", x => x.Id);
                });

            // crm_object_mappings links a local entity, given by type plus id, to a remote object
            // with an optional parent id. Like contact_sync_cache, it carries TenantIntegrationId
            // without a foreign key. It also stores TenantCode and IntegrationCode as plain
            // strings that nothing in this schema ties to tenant_integrations.
            migrationBuilder.CreateTable(
                name: "crm_object_mappings",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    IntegrationCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    LocalEntityType = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    LocalEntityId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    RemoteObjectType = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    RemoteObjectId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    RemoteParentId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    MetadataJson = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key alone doesn't stop duplicate mappings; the four-column
                    // unique index created after the tables does that.
                    table.PrimaryKey("PK_crm_object_mappings", x => x.Id);
                });

            // integration_definitions is the table tenant_integrations points at. Category,
            // AuthenticationType and Status are plain integers with no check constraint, so the
            // database accepts any int. Code is made unique by an index further down.
            migrationBuilder.CreateTable(
                name: "integration_definitions",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    Name = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Version = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    Category = table.Column<int>(type: "integer", nullable: false),
                    LogoUrl = table.Column<string>(type: "character varying(512)", maxLength: 512, nullable: true),
                    Description = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    AuthenticationType = table.Column<int>(type: "integer", nullable: false),
                    DocumentationUrl = table.Column<string>(type: "character varying(512)", maxLength: 512, nullable: true),
                    WebsiteUrl = table.Column<string>(type: "character varying(512)", maxLength: 512, nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // This key is the target of the Restrict foreign key from tenant_integrations.
                    // A definition row therefore cannot be deleted while any tenant integration
                    // still references it.
                    table.PrimaryKey("PK_integration_definitions", x => x.Id);
                });

            // integration_jobs holds one JSON payload per event and Capability, along with Status,
            // AttemptCount, an optional NextAttemptAt and LastError. EventVersion becomes 1 when
            // an insert omits it. The unique index below rejects a second row with the same
            // TenantIntegrationId, EventId and Capability. The same EventId with a different
            // Capability is still accepted.
            migrationBuilder.CreateTable(
                name: "integration_jobs",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    IntegrationCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    EventType = table.Column<int>(type: "integer", nullable: false),
                    Capability = table.Column<int>(type: "integer", nullable: false),
                    EventId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    EventVersion = table.Column<int>(type: "integer", nullable: false, defaultValue: 1),
                    OccurredAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    PayloadJson = table.Column<string>(type: "text", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    AttemptCount = table.Column<int>(type: "integer", nullable: false),
                    NextAttemptAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastError = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // integration_job_histories references this key with cascade delete, so
                    // removing a job removes its history rows as well.
                    table.PrimaryKey("PK_integration_jobs", x => x.Id);
                });

            // oauth_state_records holds one row per State value, enforced by a unique index below.
            // Each row carries the tenant and integration codes, a required RedirectUri of up to
            // 1024 characters, optional verifier strings and ExpiresAt. No foreign key leaves this
            // table, so tenant and integration are named only by code strings.
            migrationBuilder.CreateTable(
                name: "oauth_state_records",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    State = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    TenantCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    IntegrationCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ClientChannel = table.Column<int>(type: "integer", nullable: false),
                    CodeVerifier = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    ServerCodeVerifier = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    RedirectUri = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: false),
                    DisplayName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_oauth_state_records", x => x.Id);
                });

            // tenant_integrations has one row per configured integration. Tokens, keys, client
            // data and endpoint data sit in nullable columns, alongside health fields and two JSON
            // columns. When an insert omits them, IsSystem becomes false and ProviderSettingsJson
            // becomes the two-character string "{}"; the latter is also declared not null.
            // ProviderMetadataJson stays nullable. DefaultCountryCode is capped at two characters.
            // ExpiresAt and LastHealthCheckAt are nullable, unlike CreatedAt and UpdatedAt.
            migrationBuilder.CreateTable(
                name: "tenant_integrations",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IntegrationDefinitionId = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    IntegrationCode = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    DisplayName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    IsSystem = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    Provider = table.Column<int>(type: "integer", nullable: false),
                    Environment = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    AccessToken = table.Column<string>(type: "text", nullable: true),
                    RefreshToken = table.Column<string>(type: "text", nullable: true),
                    ExpiresAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ApiKey = table.Column<string>(type: "text", nullable: true),
                    WebhookSigningSecret = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ClientSecret = table.Column<string>(type: "text", nullable: true),
                    InstanceUrl = table.Column<string>(type: "text", nullable: true),
                    ExternalAccountId = table.Column<string>(type: "text", nullable: true),
                    ExternalAccountName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ApiVersion = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    DefaultCountryCode = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: true),
                    CredentialReference = table.Column<string>(type: "character varying(2048)", maxLength: 2048, nullable: true),
                    ConnectionState = table.Column<int>(type: "integer", nullable: false),
                    LastHealthCheckAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastHealthError = table.Column<string>(type: "text", nullable: true),
                    ProviderMetadataJson = table.Column<string>(type: "text", nullable: true),
                    ProviderSettingsJson = table.Column<string>(type: "text", nullable: false, defaultValue: "{}"),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The cascading foreign keys of six tables below refer to this primary key.
                    table.PrimaryKey("PK_tenant_integrations", x => x.Id);
                    // Restrict means deleting an integration_definitions row that a tenant
                    // integration still references fails; the rows are neither removed nor
                    // orphaned. The trailing "~" shows the name was shortened to fit PostgreSQL's
                    // 63-character identifier limit, as with other names ending that way below.
                    table.ForeignKey(
                        name: "FK_tenant_integrations_integration_definitions_IntegrationDefi~",
                        column: x => x.IntegrationDefinitionId,
                        principalSchema: "integration",
                        principalTable: "integration_definitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // integration_job_histories holds Status and AttemptNumber rows for a job, with an
            // optional message and JSON detail. It comes after integration_jobs because its
            // foreign key points there.
            migrationBuilder.CreateTable(
                name: "integration_job_histories",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    IntegrationJobId = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    AttemptNumber = table.Column<int>(type: "integer", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: true),
                    DetailJson = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_integration_job_histories", x => x.Id);
                    // With cascade, deleting an integration_jobs row deletes all its history rows
                    // in the same statement.
                    table.ForeignKey(
                        name: "FK_integration_job_histories_integration_jobs_IntegrationJobId",
                        column: x => x.IntegrationJobId,
                        principalSchema: "integration",
                        principalTable: "integration_jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // crm_activity_config holds per-integration settings for one Kind: target object name,
            // owner mode with an optional fallback remote owner id, whether to write when
            // unmatched, and recording options. The unique index below allows one row per Kind per
            // integration. crm_field_mapping rows hang off this table.
            migrationBuilder.CreateTable(
                name: "crm_activity_config",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: false),
                    TargetObjectName = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    OwnerMode = table.Column<int>(type: "integer", nullable: false),
                    FallbackRemoteOwnerId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    WriteWhenUnmatched = table.Column<bool>(type: "boolean", nullable: false),
                    AttachRecording = table.Column<bool>(type: "boolean", nullable: false),
                    RecordingDelivery = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // crm_field_mapping references this key with cascade delete, so removing a
                    // config row removes its field mappings.
                    table.PrimaryKey("PK_crm_activity_config", x => x.Id);
                    // Deleting the tenant integration deletes this config. Through
                    // crm_field_mapping's own cascade, that delete also removes every mapping
                    // under the config.
                    table.ForeignKey(
                        name: "FK_crm_activity_config_tenant_integrations_TenantIntegrationId",
                        column: x => x.TenantIntegrationId,
                        principalSchema: "integration",
                        principalTable: "tenant_integrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // crm_lookup_object_config holds per-integration object entries with Priority,
            // Strategy, StopOnMatch and a required DisplayFieldsCsv string of up to 1000
            // characters. Condition is nullable and is part of the unique key below, which changes
            // how duplicates are caught.
            migrationBuilder.CreateTable(
                name: "crm_lookup_object_config",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: false),
                    ObjectName = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    Priority = table.Column<int>(type: "integer", nullable: false),
                    Strategy = table.Column<int>(type: "integer", nullable: false),
                    StopOnMatch = table.Column<bool>(type: "boolean", nullable: false),
                    DisplayFieldsCsv = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: false),
                    AdditionalFilter = table.Column<string>(type: "text", nullable: true),
                    Condition = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    // crm_lookup_field_config's cascading foreign key targets this primary key.
                    table.PrimaryKey("PK_crm_lookup_object_config", x => x.Id);
                    // The cascade from tenant_integrations continues down to
                    // crm_lookup_field_config rows through that table's own cascade.
                    table.ForeignKey(
                        name: "FK_crm_lookup_object_config_tenant_integrations_TenantIntegrat~",
                        column: x => x.TenantIntegrationId,
                        principalSchema: "integration",
                        principalTable: "tenant_integrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // crm_sync_state keeps one row per CallId and ActivityKind within an integration. Each
            // row has a required IdempotencyKey, the optional remote id and URL, attempt counters,
            // and the last error split into class, code and message. It also holds the matched
            // object, record and field. All three timestamps are nullable, so a row can exist
            // before any attempt is recorded.
            migrationBuilder.CreateTable(
                name: "crm_sync_state",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    CallId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ActivityKind = table.Column<int>(type: "integer", nullable: false),
                    IdempotencyKey = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    RemoteId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    RemoteUrl = table.Column<string>(type: "character varying(2048)", maxLength: 2048, nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    AttemptCount = table.Column<int>(type: "integer", nullable: false),
                    LastErrorClass = table.Column<int>(type: "integer", nullable: false),
                    LastErrorCode = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    LastErrorMessage = table.Column<string>(type: "text", nullable: true),
                    ResolutionStatus = table.Column<int>(type: "integer", nullable: false),
                    MatchedObjectName = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    MatchedRecordId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    MatchedField = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    FirstAttemptAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastAttemptAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CompletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_crm_sync_state", x => x.Id);
                    // Sync state rows are removed with their tenant integration.
                    table.ForeignKey(
                        name: "FK_crm_sync_state_tenant_integrations_TenantIntegrationId",
                        column: x => x.TenantIntegrationId,
                        principalSchema: "integration",
                        principalTable: "tenant_integrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // crm_user_mapping pairs a tenant user Guid with a remote user id, plus optional
            // remote email and name. Two unique indexes below make that pairing one-to-one within
            // an integration.
            migrationBuilder.CreateTable(
                name: "crm_user_mapping",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantUserId = table.Column<Guid>(type: "uuid", nullable: false),
                    RemoteUserId = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    RemoteUserEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    RemoteUserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_crm_user_mapping", x => x.Id);
                    // Mappings are deleted with their tenant integration.
                    table.ForeignKey(
                        name: "FK_crm_user_mapping_tenant_integrations_TenantIntegrationId",
                        column: x => x.TenantIntegrationId,
                        principalSchema: "integration",
                        principalTable: "tenant_integrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // integration_event_subscriptions enables an EventType per integration, with an
            // optional payload template JSON. EventVersion defaults to 1. The unique key below
            // covers EventType but not EventVersion, so an integration holds one row per event
            // type whatever the version.
            migrationBuilder.CreateTable(
                name: "integration_event_subscriptions",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    EventType = table.Column<int>(type: "integer", nullable: false),
                    EventVersion = table.Column<int>(type: "integer", nullable: false, defaultValue: 1),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    PayloadTemplateJson = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_integration_event_subscriptions", x => x.Id);
                    // The name is shortened with "~". The cascade removes subscriptions with their
                    // tenant integration.
                    table.ForeignKey(
                        name: "FK_integration_event_subscriptions_tenant_integrations_TenantI~",
                        column: x => x.TenantIntegrationId,
                        principalSchema: "integration",
                        principalTable: "tenant_integrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // integration_preferences stores key/value rows per integration; the key is capped at
            // 128 characters and the value is required text.
            migrationBuilder.CreateTable(
                name: "integration_preferences",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TenantIntegrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    PreferenceKey = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    PreferenceValue = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_integration_preferences", x => x.Id);
                    // Preferences are deleted together with their tenant integration.
                    table.ForeignKey(
                        name: "FK_integration_preferences_tenant_integrations_TenantIntegrati~",
                        column: x => x.TenantIntegrationId,
                        principalSchema: "integration",
                        principalTable: "tenant_integrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // crm_field_mapping entries pair a TargetField with a SourceField. Each entry has
            // flags, an optional constant, a transformation name with JSON arguments, an optional
            // MaxLength and an optional Condition. The table comes after crm_activity_config
            // because its foreign key targets that table.
            migrationBuilder.CreateTable(
                name: "crm_field_mapping",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CrmActivityConfigId = table.Column<Guid>(type: "uuid", nullable: false),
                    TargetField = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    SourceField = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    SkipIfEmpty = table.Column<bool>(type: "boolean", nullable: false),
                    Transformation = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                    TransformationArgsJson = table.Column<string>(type: "text", nullable: true),
                    ConstantValue = table.Column<string>(type: "text", nullable: true),
                    MaxLength = table.Column<int>(type: "integer", nullable: true),
                    Condition = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_crm_field_mapping", x => x.Id);
                    // Mappings go with their activity config, which in turn cascades from
                    // tenant_integrations, so one tenant integration delete clears both levels.
                    table.ForeignKey(
                        name: "FK_crm_field_mapping_crm_activity_config_CrmActivityConfigId",
                        column: x => x.CrmActivityConfigId,
                        principalSchema: "integration",
                        principalTable: "crm_activity_config",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // crm_lookup_field_config holds per-object field entries with Priority, MatchMode,
            // Normalization and UseForLookup. It comes after crm_lookup_object_config because of
            // its foreign key.
            migrationBuilder.CreateTable(
                name: "crm_lookup_field_config",
                schema: "integration",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CrmLookupObjectConfigId = table.Column<Guid>(type: "uuid", nullable: false),
                    FieldName = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Priority = table.Column<int>(type: "integer", nullable: false),
                    MatchMode = table.Column<int>(type: "integer", nullable: false),
                    Normalization = table.Column<int>(type: "integer", nullable: false),
                    UseForLookup = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_crm_lookup_field_config", x => x.Id);
                    // Field entries are deleted when their lookup object config is, including when
                    // that config is itself removed by the tenant_integrations cascade.
                    table.ForeignKey(
                        name: "FK_crm_lookup_field_config_crm_lookup_object_config_CrmLookupO~",
                        column: x => x.CrmLookupObjectConfigId,
                        principalSchema: "integration",
                        principalTable: "crm_lookup_object_config",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One cache row per LookupHash within a tenant integration is allowed. The same hash
            // under another integration id is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_contact_sync_cache_TenantIntegrationId_LookupHash",
                schema: "integration",
                table: "contact_sync_cache",
                columns: new[] { "TenantIntegrationId", "LookupHash" },
                unique: true);

            // PostgreSQL does not index the referencing side of a foreign key on its own. This
            // index lets cascade deletes from tenant_integrations find child rows without a full
            // scan.
            migrationBuilder.CreateIndex(
                name: "IX_crm_activity_config_TenantIntegrationId",
                schema: "integration",
                table: "crm_activity_config",
                column: "TenantIntegrationId");

            // At most one activity config per Kind per tenant integration; inserting a second row
            // with the same pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_crm_activity_config_TenantIntegrationId_Kind",
                schema: "integration",
                table: "crm_activity_config",
                columns: new[] { "TenantIntegrationId", "Kind" },
                unique: true);

            // Index on the foreign key column, used when the cascade from crm_activity_config
            // looks up child rows.
            migrationBuilder.CreateIndex(
                name: "IX_crm_field_mapping_CrmActivityConfigId",
                schema: "integration",
                table: "crm_field_mapping",
                column: "CrmActivityConfigId");

            // Within one activity config a TargetField appears at most once, while several
            // mappings may share a SourceField.
            migrationBuilder.CreateIndex(
                name: "IX_crm_field_mapping_CrmActivityConfigId_TargetField",
                schema: "integration",
                table: "crm_field_mapping",
                columns: new[] { "CrmActivityConfigId", "TargetField" },
                unique: true);

            // Index on the foreign key column, serving the cascade from crm_lookup_object_config.
            migrationBuilder.CreateIndex(
                name: "IX_crm_lookup_field_config_CrmLookupObjectConfigId",
                schema: "integration",
                table: "crm_lookup_field_config",
                column: "CrmLookupObjectConfigId");

            // Each FieldName appears at most once per lookup object config.
            migrationBuilder.CreateIndex(
                name: "IX_crm_lookup_field_config_CrmLookupObjectConfigId_FieldName",
                schema: "integration",
                table: "crm_lookup_field_config",
                columns: new[] { "CrmLookupObjectConfigId", "FieldName" },
                unique: true);

            // Index on the foreign key column, serving the cascade from tenant_integrations.
            migrationBuilder.CreateIndex(
                name: "IX_crm_lookup_object_config_TenantIntegrationId",
                schema: "integration",
                table: "crm_lookup_object_config",
                column: "TenantIntegrationId");

            // Condition is nullable, and PostgreSQL treats NULLs as distinct in unique indexes by
            // default. Two rows with the same TenantIntegrationId and ObjectName and a null
            // Condition are therefore both accepted. If both rows have Condition 1, the second
            // insert fails.
            migrationBuilder.CreateIndex(
                name: "IX_crm_lookup_object_config_TenantIntegrationId_ObjectName_Con~",
                schema: "integration",
                table: "crm_lookup_object_config",
                columns: new[] { "TenantIntegrationId", "ObjectName", "Condition" },
                unique: true);

            // This non-unique index serves lookups that know TenantCode, LocalEntityType and
            // LocalEntityId but not the integration id; it enforces nothing.
            migrationBuilder.CreateIndex(
                name: "IX_crm_object_mappings_TenantCode_LocalEntityType_LocalEntityId",
                schema: "integration",
                table: "crm_object_mappings",
                columns: new[] { "TenantCode", "LocalEntityType", "LocalEntityId" });

            // Per integration, a local entity maps to at most one remote object of each
            // RemoteObjectType. The same LocalEntityType and LocalEntityId can have two rows only
            // if their RemoteObjectType values differ.
            migrationBuilder.CreateIndex(
                name: "IX_crm_object_mappings_TenantIntegrationId_LocalEntityType_Loc~",
                schema: "integration",
                table: "crm_object_mappings",
                columns: new[] { "TenantIntegrationId", "LocalEntityType", "LocalEntityId", "RemoteObjectType" },
                unique: true);

            // Non-unique, so a lookup by CallId alone can return rows from several integrations
            // and activity kinds.
            migrationBuilder.CreateIndex(
                name: "IX_crm_sync_state_CallId",
                schema: "integration",
                table: "crm_sync_state",
                column: "CallId");

            // Index on the foreign key column for the cascade from tenant_integrations.
            migrationBuilder.CreateIndex(
                name: "IX_crm_sync_state_TenantIntegrationId",
                schema: "integration",
                table: "crm_sync_state",
                column: "TenantIntegrationId");

            // Only one sync state is allowed per call and ActivityKind within an integration. A
            // later attempt has to update the existing row, because inserting the same triple
            // again fails.
            migrationBuilder.CreateIndex(
                name: "IX_crm_sync_state_TenantIntegrationId_CallId_ActivityKind",
                schema: "integration",
                table: "crm_sync_state",
                columns: new[] { "TenantIntegrationId", "CallId", "ActivityKind" },
                unique: true);

            // Index on the foreign key column for the cascade from tenant_integrations.
            migrationBuilder.CreateIndex(
                name: "IX_crm_user_mapping_TenantIntegrationId",
                schema: "integration",
                table: "crm_user_mapping",
                column: "TenantIntegrationId");

            // A remote user id is mapped at most once per integration.
            migrationBuilder.CreateIndex(
                name: "IX_crm_user_mapping_TenantIntegrationId_RemoteUserId",
                schema: "integration",
                table: "crm_user_mapping",
                columns: new[] { "TenantIntegrationId", "RemoteUserId" },
                unique: true);

            // With the previous index this makes the mapping one-to-one, because a tenant user
            // also appears at most once per integration.
            migrationBuilder.CreateIndex(
                name: "IX_crm_user_mapping_TenantIntegrationId_TenantUserId",
                schema: "integration",
                table: "crm_user_mapping",
                columns: new[] { "TenantIntegrationId", "TenantUserId" },
                unique: true);

            // Non-unique index for finding one tenant user's mappings across all integrations.
            migrationBuilder.CreateIndex(
                name: "IX_crm_user_mapping_TenantUserId",
                schema: "integration",
                table: "crm_user_mapping",
                column: "TenantUserId");

            // Code is unique across all definitions; a second definition with an existing code is
            // rejected.
            migrationBuilder.CreateIndex(
                name: "IX_integration_definitions_Code",
                schema: "integration",
                table: "integration_definitions",
                column: "Code",
                unique: true);

            // Allows one subscription per EventType per integration, regardless of EventVersion.
            migrationBuilder.CreateIndex(
                name: "IX_integration_event_subscriptions_TenantIntegrationId_EventTy~",
                schema: "integration",
                table: "integration_event_subscriptions",
                columns: new[] { "TenantIntegrationId", "EventType" },
                unique: true);

            // Index on the foreign key column, used by the cascade from integration_jobs.
            migrationBuilder.CreateIndex(
                name: "IX_integration_job_histories_IntegrationJobId",
                schema: "integration",
                table: "integration_job_histories",
                column: "IntegrationJobId");

            // Status leads this B-tree index, so it serves filters on Status alone or on Status
            // with a NextAttemptAt range or ordering. A query on NextAttemptAt alone cannot seek
            // through it.
            migrationBuilder.CreateIndex(
                name: "IX_integration_jobs_Status_NextAttemptAt",
                schema: "integration",
                table: "integration_jobs",
                columns: new[] { "Status", "NextAttemptAt" });

            // Rejects a second job for the same TenantIntegrationId, EventId and Capability. The
            // table has no foreign key on TenantIntegrationId, so the id itself is never checked.
            migrationBuilder.CreateIndex(
                name: "IX_integration_jobs_TenantIntegrationId_EventId_Capability",
                schema: "integration",
                table: "integration_jobs",
                columns: new[] { "TenantIntegrationId", "EventId", "Capability" },
                unique: true);

            // Allows one value per PreferenceKey per integration, so changing a preference means
            // updating the existing row.
            migrationBuilder.CreateIndex(
                name: "IX_integration_preferences_TenantIntegrationId_PreferenceKey",
                schema: "integration",
                table: "integration_preferences",
                columns: new[] { "TenantIntegrationId", "PreferenceKey" },
                unique: true);

            // Non-unique index on ExpiresAt for range scans, such as finding rows whose expiry is
            // before a given time.
            migrationBuilder.CreateIndex(
                name: "IX_oauth_state_records_ExpiresAt",
                schema: "integration",
                table: "oauth_state_records",
                column: "ExpiresAt");

            // State strings are unique across all tenants, so a lookup by State returns at most
            // one row.
            migrationBuilder.CreateIndex(
                name: "IX_oauth_state_records_State",
                schema: "integration",
                table: "oauth_state_records",
                column: "State",
                unique: true);

            // Index on the foreign key column, used by the Restrict check when a definition row is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_tenant_integrations_IntegrationDefinitionId",
                schema: "integration",
                table: "tenant_integrations",
                column: "IntegrationDefinitionId");

            // This partial unique index covers only rows where IsSystem is false, so each tenant
            // may hold one non-system integration per definition. A system row with the same
            // TenantCode and IntegrationDefinitionId does not conflict. The column name is quoted
            // because PostgreSQL folds unquoted identifiers to lower case and the column was
            // created as "IsSystem".
            migrationBuilder.CreateIndex(
                name: "ix_tenant_integrations_one_per_tenant",
                schema: "integration",
                table: "tenant_integrations",
                columns: new[] { "TenantCode", "IntegrationDefinitionId" },
                unique: true,
                filter: "\"IsSystem\" = FALSE");

            // This partial unique index covers only system rows: at most one row with IsSystem
            // true per IntegrationCode, across all tenants. Two system rows with the same
            // IntegrationCode under different tenant codes conflict. Non-system rows with that
            // code are not affected.
            migrationBuilder.CreateIndex(
                name: "ix_tenant_integrations_one_system_per_code",
                schema: "integration",
                table: "tenant_integrations",
                column: "IntegrationCode",
                unique: true,
                filter: "\"IsSystem\" = TRUE");

            // Non-unique index for listing a tenant's integrations, optionally narrowed by
            // Enabled.
            migrationBuilder.CreateIndex(
                name: "IX_tenant_integrations_TenantCode_Enabled",
                schema: "integration",
                table: "tenant_integrations",
                columns: new[] { "TenantCode", "Enabled" });

            // ExternalAccountId is nullable, and NULLs are distinct here. Any number of rows
            // without an account id can therefore share a TenantCode and Provider. Once two rows
            // carry the same account id for the same tenant and provider, the second insert fails.
            migrationBuilder.CreateIndex(
                name: "IX_tenant_integrations_TenantCode_Provider_ExternalAccountId",
                schema: "integration",
                table: "tenant_integrations",
                columns: new[] { "TenantCode", "Provider", "ExternalAccountId" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run in reverse dependency order. Dropping a table also drops its indexes and
            // its outgoing foreign keys, which is what later frees its parent table to be dropped.
            // contact_sync_cache has no foreign keys in either direction, so it can go first.
            migrationBuilder.DropTable(
                name: "contact_sync_cache",
                schema: "integration");

            // Must come before crm_activity_config, whose key this table's foreign key references.
            migrationBuilder.DropTable(
                name: "crm_field_mapping",
                schema: "integration");

            // Must come before crm_lookup_object_config, for the same reason.
            migrationBuilder.DropTable(
                name: "crm_lookup_field_config",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_object_mappings",
                schema: "integration");

            // Has to precede tenant_integrations, which its foreign key references.
            migrationBuilder.DropTable(
                name: "crm_sync_state",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_user_mapping",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "integration_event_subscriptions",
                schema: "integration");

            // Must be dropped before integration_jobs, which its foreign key references.
            migrationBuilder.DropTable(
                name: "integration_job_histories",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "integration_preferences",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "oauth_state_records",
                schema: "integration");

            // No table references it any more now that crm_field_mapping is gone, and it must
            // still precede tenant_integrations.
            migrationBuilder.DropTable(
                name: "crm_activity_config",
                schema: "integration");

            // crm_lookup_field_config is already gone, so nothing references this table, and it
            // still precedes tenant_integrations.
            migrationBuilder.DropTable(
                name: "crm_lookup_object_config",
                schema: "integration");

            // Safe to drop only after integration_job_histories, the one table referencing it.
            migrationBuilder.DropTable(
                name: "integration_jobs",
                schema: "integration");

            // Comes only after all six tables whose foreign keys referenced it have been dropped.
            migrationBuilder.DropTable(
                name: "tenant_integrations",
                schema: "integration");

            // Goes last, because tenant_integrations' Restrict key pointed here until the previous
            // drop.
            migrationBuilder.DropTable(
                name: "integration_definitions",
                schema: "integration");
        }
    }
}
