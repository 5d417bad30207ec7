using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYVITIX.Integration.Core.Data;

#nullable disable

namespace CYVITIX.Integration.Core.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(IntegrationDbContext))]
    [Migration("20260923143211_InitialIntegrationSchema")]
    public partial class InitialIntegrationSchema : Migration
    {
    }
}
