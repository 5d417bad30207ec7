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
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops every table this migration creates, so reverting it discards all
            // integration data in the "integration" schema. The order matters: tables that other
            // tables may reference come last, so each drop runs after its dependents are gone.
            migrationBuilder.DropTable(
                name: "contact_sync_cache",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_field_mapping",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_lookup_field_config",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_object_mappings",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_sync_state",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_user_mapping",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "integration_event_subscriptions",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "integration_job_histories",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "integration_preferences",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "oauth_state_records",
                schema: "integration");

            // From here on, each table is dropped only after the tables above that may point to it
            // are gone. Moving one of these drops earlier can make the database reject it.
            migrationBuilder.DropTable(
                name: "crm_activity_config",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "crm_lookup_object_config",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "integration_jobs",
                schema: "integration");

            migrationBuilder.DropTable(
                name: "tenant_integrations",
                schema: "integration");

            // Integration definitions come last because every table above may depend on them.
            migrationBuilder.DropTable(
                name: "integration_definitions",
                schema: "integration");
        }
    }
}
