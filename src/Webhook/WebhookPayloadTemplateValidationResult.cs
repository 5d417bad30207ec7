/*
 * Carries the outcome of a payload template check: Ok marks it valid with no error, and Fail marks
 * it invalid with a message.
 */
namespace CYVITIX.Integration.Core.Webhook;

public sealed class WebhookPayloadTemplateValidationResult
{
	public bool IsValid { get; init; }

	public string? Error { get; init; }

	public static WebhookPayloadTemplateValidationResult Ok()
	{
		return new WebhookPayloadTemplateValidationResult
		{
			IsValid = true
		};
	}

	public static WebhookPayloadTemplateValidationResult Fail(string error)
	{
		return new WebhookPayloadTemplateValidationResult
		{
			IsValid = false,
			Error = error
		};
	}
}
