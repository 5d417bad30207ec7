/*
 * Two contracts that are looked up by integration code. IAuthHandler covers connecting: StartAsync
 * yields an AuthStartResult, CompleteAsync turns a separate completion request into a TokenBundle,
 * and RefreshAsync renews tokens from a stored TenantIntegration. IIntegrationAdapter pushes one
 * payload type per method to the remote system under a shared IntegrationContext and answers with
 * an AdapterResult.
 */
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Integration.Core.Models.Auth;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Contracts;

/// <summary>Resolves by integration code via <c>IAuthHandlerFactory</c>.</summary>
public interface IAuthHandler
{
    /// <summary>
    /// The integration code this handler serves, such as IntegrationCodes.Salesforce, and the key
    /// the factory resolves by.
    /// </summary>
    string Code { get; }
    AuthenticationType Type { get; }

    Task<AuthStartResult> StartAsync(AuthStartRequest request, CancellationToken cancellationToken);
    Task<TokenBundle> CompleteAsync(AuthCompleteRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the stored connection instead of a request, so anything a refresh needs must already
    /// sit on TenantIntegration.
    /// </summary>
    Task<TokenBundle> RefreshAsync(TenantIntegration connection, CancellationToken cancellationToken);
}

/// <summary>Resolves by integration code via <c>IAdapterFactory</c>.</summary>
public interface IIntegrationAdapter
{
    string Code { get; }

    /// <summary>
    /// Each sync method pairs the shared context with one payload type and returns an
    /// AdapterResult, so an outcome, including a failure, can come back as a value.
    /// </summary>
    Task<AdapterResult> SyncCallAsync(IntegrationContext ctx, CallPayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> SyncContactAsync(IntegrationContext ctx, ContactPayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> SyncCompanyAsync(IntegrationContext ctx, CompanyPayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> SyncOpportunityAsync(IntegrationContext ctx, OpportunityPayload payload, CancellationToken cancellationToken);

    Task<AdapterResult> SyncRecordingAsync(IntegrationContext ctx, RecordingPayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> SyncTranscriptAsync(IntegrationContext ctx, TranscriptPayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> SyncAiSummaryAsync(IntegrationContext ctx, AiSummaryPayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> SyncBookmarkAsync(IntegrationContext ctx, BookmarkPayload payload, CancellationToken cancellationToken);

    Task<AdapterResult> SendMessageAsync(IntegrationContext ctx, MessagePayload payload, CancellationToken cancellationToken);
    Task<AdapterResult> DeleteActivityAsync(IntegrationContext ctx, DeleteActivityPayload payload, CancellationToken cancellationToken);

    /// <summary>
    /// Takes no payload, so it can draw only on the context's connection and settings.
    /// </summary>
    Task<AdapterResult> TestConnectionAsync(IntegrationContext ctx, CancellationToken cancellationToken);
}
