using CYVITIX.Integration.Core.Configuration;
using CYVITIX.Integration.Core.Contracts;
using CYVITIX.Integration.Core.Data;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Integration.Core.Factories;
using CYVITIX.Integration.Core.Models.Auth;
using CYVITIX.Integration.Core.Services;
using CYVITIX.Services.Messaging.Integration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace CYVITIX.Integration.Core.Tests;

public sealed class HostTests
{
    [Fact]
    public void AddIntegrationCore_resolves_the_platform_and_needs_a_connection_string()
    {
        using var services = IntegrationHost.Build(new() { ["ConnectionStrings:DatabaseConnection"] = IntegrationHost.NewDatabase() });
        using (var scope = services.CreateScope())
        {
            var provider = scope.ServiceProvider;
            Assert.NotNull(provider.GetRequiredService<IntegrationDbContext>());
            Assert.IsType<CrmObjectMappingService>(provider.GetRequiredService<ICrmObjectMappingService>());
            Assert.IsType<IntegrationRouteCacheWriter>(provider.GetRequiredService<IIntegrationRouteCacheWriter>());
            Assert.IsType<AdapterFactory>(provider.GetRequiredService<IAdapterFactory>());
            Assert.IsType<AuthHandlerFactory>(provider.GetRequiredService<IAuthHandlerFactory>());
            Assert.NotNull(provider.GetRequiredService<IOptions<IntegrationOAuthOptions>>().Value);
            var clients = provider.GetRequiredService<IHttpClientFactory>();
            Assert.NotNull(clients.CreateClient("integration-oauth"));
            Assert.NotNull(clients.CreateClient("integration-webhook"));
        }

        using var bare = IntegrationHost.Build(new());
        using var bareScope = bare.CreateScope();
        var error = Assert.Throws<InvalidOperationException>(() => bareScope.ServiceProvider.GetRequiredService<IntegrationDbContext>());
        Assert.Equal("ConnectionStrings:DatabaseConnection is required for Integration platform", error.Message);
    }

    [Fact]
    public void Factories_resolve_the_callers_adapter_and_handler_by_code_ignoring_case()
    {
        using var services = IntegrationHost.Build(new(), s =>
        {
            s.AddSingleton<IIntegrationAdapter>(new TestAdapter(IntegrationCodes.Salesforce));
            s.AddSingleton<IIntegrationAdapter>(new TestAdapter(IntegrationCodes.HubSpot));
            s.AddSingleton<IAuthHandler>(new TestAuthHandler(IntegrationCodes.Salesforce));
        });

        var adapters = services.GetRequiredService<IAdapterFactory>();
        Assert.Equal(IntegrationCodes.HubSpot, adapters.Resolve("HubSpot").Code);
        Assert.Equal(IntegrationCodes.Salesforce, services.GetRequiredService<IAuthHandlerFactory>().Resolve("SALESFORCE").Code);
        Assert.Contains("'zoho'", Assert.Throws<InvalidOperationException>(() => adapters.Resolve("zoho")).Message);
        Assert.Throws<InvalidOperationException>(() => services.GetRequiredService<IAuthHandlerFactory>().Resolve(IntegrationCodes.HubSpot));
    }

    [Fact]
    public void Factories_refuse_two_registrations_whose_codes_differ_only_in_case()
    {
        using var services = IntegrationHost.Build(new(), s =>
        {
            s.AddSingleton<IIntegrationAdapter>(new TestAdapter("slack"));
            s.AddSingleton<IIntegrationAdapter>(new TestAdapter("Slack"));
            s.AddSingleton<IAuthHandler>(new TestAuthHandler("slack"));
            s.AddSingleton<IAuthHandler>(new TestAuthHandler("SLACK"));
        });

        Assert.Throws<ArgumentException>(() => services.GetRequiredService<IAdapterFactory>());
        Assert.Throws<ArgumentException>(() => services.GetRequiredService<IAuthHandlerFactory>());
    }

    private sealed class TestAdapter(string code) : IIntegrationAdapter
    {
        public string Code => code;

        private static Task<AdapterResult> Unsupported() => Task.FromResult(AdapterResult.NotSupported("test"));

        public Task<AdapterResult> SyncCallAsync(IntegrationContext ctx, CallPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncContactAsync(IntegrationContext ctx, ContactPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncCompanyAsync(IntegrationContext ctx, CompanyPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncOpportunityAsync(IntegrationContext ctx, OpportunityPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncRecordingAsync(IntegrationContext ctx, RecordingPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncTranscriptAsync(IntegrationContext ctx, TranscriptPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncAiSummaryAsync(IntegrationContext ctx, AiSummaryPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SyncBookmarkAsync(IntegrationContext ctx, BookmarkPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> SendMessageAsync(IntegrationContext ctx, MessagePayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> DeleteActivityAsync(IntegrationContext ctx, DeleteActivityPayload payload, CancellationToken cancellationToken) => Unsupported();
        public Task<AdapterResult> TestConnectionAsync(IntegrationContext ctx, CancellationToken cancellationToken) => Unsupported();
    }

    private sealed class TestAuthHandler(string code) : IAuthHandler
    {
        public string Code => code;
        public AuthenticationType Type => AuthenticationType.OAuth2;

        public Task<AuthStartResult> StartAsync(AuthStartRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<TokenBundle> CompleteAsync(AuthCompleteRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<TokenBundle> RefreshAsync(TenantIntegration connection, CancellationToken cancellationToken) => throw new NotSupportedException();
    }
}
