/*
 * Validates and renders JSON templates that shape outgoing webhook bodies for a business event. A
 * template is a JSON object whose string values starting with "$." are selectors. Validate checks
 * the size, parses with duplicate keys rejected, and walks the tree enforcing node and depth
 * limits and an exact per-event allowlist from the payload catalog. Render resolves the template
 * through the catalog and validates it. It then builds a canonical envelope around the event
 * payload and copies the template, replacing each selector with the value at that path in the
 * envelope.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Webhook;

public static class WebhookPayloadTemplateRenderer
{
	public const int MaxDepth = 8;

	public const int MaxNodes = 200;

	public const int MaxTemplateChars = 16384;

	/// <summary>
	/// The fallback message is used only when a failed result carries no Error.
	/// </summary>
	public static void ValidateOrThrow(BusinessEventType eventType, int version, string templateJson)
	{
		WebhookPayloadTemplateValidationResult result = Validate(eventType, version, templateJson);
		if (!result.IsValid)
		{
			throw new InvalidOperationException(result.Error ?? "Invalid payload template.");
		}
	}

	/// <summary>
	/// A blank template counts as valid without any catalog lookup. Failures come back as results:
	/// the exceptions that ValidateNode throws are turned into Fail here.
	/// </summary>
	public static WebhookPayloadTemplateValidationResult Validate(BusinessEventType eventType, int version, string templateJson)
	{
		if (string.IsNullOrWhiteSpace(templateJson))
		{
			return WebhookPayloadTemplateValidationResult.Ok();
		}
		if (templateJson.Length > MaxTemplateChars)
		{
			return WebhookPayloadTemplateValidationResult.Fail($"Payload template exceeds {MaxTemplateChars} characters.");
		}
		if (!WebhookEventPayloadCatalog.TryGet(eventType, version, out var entry))
		{
			return WebhookPayloadTemplateValidationResult.Fail($"Unsupported event version {version} for {eventType}.");
		}
		JsonNode root;
		try
		{
			// Duplicate property names are a parse error, so a template cannot give one key two
			// values.
			root = JsonNode.Parse(templateJson, documentOptions: new JsonDocumentOptions { AllowDuplicateProperties = false });
		}
		catch (JsonException ex)
		{
			return WebhookPayloadTemplateValidationResult.Fail("Payload template is not valid JSON: " + ex.Message);
		}
		if (root is not JsonObject)
		{
			return WebhookPayloadTemplateValidationResult.Fail("Payload template root must be a JSON object.");
		}
		// An ordinal set, so a selector must match a catalog selector exactly, including case.
		HashSet<string> allowedSelectors = entry.Fields.Select(f => f.Selector).ToHashSet(StringComparer.Ordinal);
		int nodeCount = 0;
		try
		{
			ValidateNode(root, allowedSelectors, 0, ref nodeCount);
		}
		catch (InvalidOperationException ex)
		{
			return WebhookPayloadTemplateValidationResult.Fail(ex.Message);
		}
		return WebhookPayloadTemplateValidationResult.Ok();
	}

	public static JsonObject Render(BusinessEventType eventType, int version, string tenantCode, string eventId, DateTimeOffset occurredAt, string payloadJson, string overrideTemplateJson)
	{
		WebhookEventCatalogEntry schema = WebhookEventPayloadCatalog.GetRequired(eventType, version);
		string templateJson = WebhookEventPayloadCatalog.ResolveTemplateJson(eventType, version, overrideTemplateJson);
		// Whatever ResolveTemplateJson returns is validated before rendering. A template that
		// breaks the limits or the allowlist throws InvalidOperationException here.
		ValidateOrThrow(eventType, version, templateJson);
		JsonObject canonical = BuildCanonicalDocument(eventType, tenantCode, eventId, occurredAt, payloadJson);
		if (JsonNode.Parse(templateJson) is not JsonObject rootTemplate)
		{
			throw new InvalidOperationException("Payload template root must be a JSON object.");
		}
		HashSet<string> allowedSelectors = schema.Fields.Select(f => f.Selector).ToHashSet(StringComparer.Ordinal);
		// RenderNode returns a new JsonObject for an object root, so the cast holds.
		return (JsonObject)RenderNode(rootTemplate, canonical, allowedSelectors);
	}

	public static JsonObject BuildCanonicalDocument(BusinessEventType eventType, string tenantCode, string eventId, DateTimeOffset occurredAt, string payloadJson)
	{
		JsonNode dataNode;
		try
		{
			// A blank payload, the literal "{}", a JSON null or unparseable text all yield an
			// empty data object. A non-object root such as an array is kept, but its keys are not
			// normalized.
			dataNode = !string.IsNullOrWhiteSpace(payloadJson) && payloadJson != "{}" ? JsonNode.Parse(payloadJson) ?? new JsonObject() : new JsonObject();
		}
		catch (JsonException)
		{
			dataNode = new JsonObject();
		}
		if (dataNode is JsonObject obj)
		{
			dataNode = NormalizeObjectKeys(obj);
		}
		// Selectors address this envelope, e.g. "$.tenantId" or "$.data.orderId". tenantId carries
		// the tenant code, and occurredAt is written in UTC round-trip form ending in +00:00.
		return new JsonObject
		{
			["eventId"] = eventId,
			["eventType"] = eventType.ToString(),
			["occurredAt"] = occurredAt.ToUniversalTime().ToString("O"),
			["tenantId"] = tenantCode,
			["data"] = dataNode.DeepClone()
		};
	}

	/// <summary>
	/// The root enters at depth 0 and each nested object or array adds one. A value inside nine
	/// containers, root included, sits at depth 9 and fails; depth 8 passes. nodeCount is shared by
	/// reference across the whole walk, so the 201st non-null node fails. JSON nulls are not
	/// counted.
	/// </summary>
	private static void ValidateNode(JsonNode? node, ISet<string> allowedSelectors, int depth, ref int nodeCount)
	{
		if (node == null)
		{
			return;
		}
		nodeCount++;
		if (nodeCount > MaxNodes)
		{
			throw new InvalidOperationException($"Payload template exceeds {MaxNodes} nodes.");
		}
		if (depth > MaxDepth)
		{
			throw new InvalidOperationException($"Payload template exceeds max depth of {MaxDepth}.");
		}
		switch (node)
		{
		case JsonObject obj:
		{
			foreach (KeyValuePair<string, JsonNode> item in obj)
			{
				ValidateNode(item.Value, allowedSelectors, depth + 1, ref nodeCount);
			}
			break;
		}
		case JsonArray arr:
		{
			foreach (JsonNode item in arr)
			{
				ValidateNode(item, allowedSelectors, depth + 1, ref nodeCount);
			}
			break;
		}
		case JsonValue val:
			{
				// Only string values beginning with "$." are treated as selectors; other strings,
				// numbers and booleans pass. Brackets, wildcards, "..", filters and "@" are
				// rejected before the allowlist check.
				if (val.TryGetValue<string>(out var text) && IsSelector(text))
				{
					if (HasUnsafeJsonPathSyntax(text))
					{
						throw new InvalidOperationException("Selector '" + text + "' uses unsupported JSONPath syntax. Use exact catalog selectors only.");
					}
					if (!allowedSelectors.Contains(text))
					{
						throw new InvalidOperationException("Selector '" + text + "' is not allowlisted for this event.");
					}
				}
				break;
			}
		}
	}

	private static JsonNode? RenderNode(JsonNode? node, JsonObject canonical, ISet<string> allowedSelectors)
	{
		switch (node)
		{
		case JsonObject obj:
		{
			JsonObject result = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in obj)
			{
				result[item.Key] = RenderNode(item.Value, canonical, allowedSelectors)?.DeepClone();
			}
			return result;
		}
		case JsonArray arr:
		{
			JsonArray result = new JsonArray();
			foreach (JsonNode item in arr)
			{
				result.Add(RenderNode(item, canonical, allowedSelectors)?.DeepClone());
			}
			return result;
		}
		case JsonValue val:
			{
				if (val.TryGetValue<string>(out var text) && IsSelector(text))
				{
					if (!allowedSelectors.Contains(text))
					{
						throw new InvalidOperationException("Selector '" + text + "' is not allowlisted for this event.");
					}
					// The resolved node still belongs to the canonical document, and a JsonNode
					// can have only one parent, so it is cloned. A missing path renders as JSON
					// null; the key is kept.
					return ResolveSelector(canonical, text)?.DeepClone() ?? JsonValue.Create<string>(null);
				}
				break;
			}
		}
		if (node != null)
		{
			return node.DeepClone();
		}
		return null;
	}

	/// <summary>
	/// Walks dot-separated property names from the envelope root: "$.data.customer.name" reads
	/// data, then customer, then name. A missing property or a non-object step gives null, and
	/// there is no array indexing. Matching is case-sensitive, so payload keys must be addressed in
	/// their camel-cased form.
	/// </summary>
	internal static JsonNode? ResolveSelector(JsonObject canonical, string selector)
	{
		if (!selector.StartsWith("$.", StringComparison.Ordinal))
		{
			return null;
		}
		string[] parts = selector[2..].Split('.', StringSplitOptions.RemoveEmptyEntries);
		JsonNode current = canonical;
		foreach (string part in parts)
		{
			if (current is not JsonObject obj || !obj.TryGetPropertyValue(part, out current))
			{
				return null;
			}
		}
		return current;
	}

	private static bool IsSelector(string text)
	{
		return text.StartsWith("$.", StringComparison.Ordinal);
	}

	private static bool HasUnsafeJsonPathSyntax(string text)
	{
		return text.Contains('[', StringComparison.Ordinal) || text.Contains(']', StringComparison.Ordinal) || text.Contains('*', StringComparison.Ordinal) || text.Contains("..", StringComparison.Ordinal) || text.Contains('(', StringComparison.Ordinal) || text.Contains(')', StringComparison.Ordinal) || text.Contains('?', StringComparison.Ordinal) || text.Contains('@', StringComparison.Ordinal);
	}

	/// <summary>
	/// Rebuilds the object recursively with each key's first letter lowered, descending into nested
	/// objects and arrays. If two keys map to the same name, such as "Name" and "name", the later
	/// one wins.
	/// </summary>
	private static JsonObject NormalizeObjectKeys(JsonObject source)
	{
		JsonObject result = new JsonObject();
		foreach (KeyValuePair<string, JsonNode> item in source)
		{
			string key = ToCamelCase(item.Key);
			JsonNode? node = item.Value;
			if (node is not JsonObject obj)
			{
				if (node is not JsonArray arr)
				{
					node = node?.DeepClone();
				}
				else
				{
					node = NormalizeArray(arr);
				}
			}
			else
			{
				node = NormalizeObjectKeys(obj);
			}
			result[key] = node;
		}
		return result;
	}

	private static JsonArray NormalizeArray(JsonArray source)
	{
		JsonArray result = new JsonArray();
		foreach (JsonNode item in source)
		{
			JsonNode? node;
			if (item is not JsonObject obj)
			{
				if (item is not JsonArray arr)
				{
					node = item?.DeepClone();
				}
				else
				{
					node = NormalizeArray(arr);
				}
			}
			else
			{
				node = NormalizeObjectKeys(obj);
			}
			result.Add(node);
		}
		return result;
	}

	private static string ToCamelCase(string name)
	{
		// Only the first character changes: "CustomerID" becomes "customerID". Keys that already
		// start lowercase, and empty keys, are returned unchanged.
		if (string.IsNullOrEmpty(name) || char.IsLower(name[0]))
		{
			return name;
		}
		return char.ToLowerInvariant(name[0]) + name.Substring(1);
	}
}
