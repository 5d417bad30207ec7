/*
 * Tests the webhook event catalog and the template renderer. The catalog supplies allowlisted
 * selectors and a default template for each event version. The renderer validates a tenant
 * template against those selectors and against size, depth and node limits. It then fills the
 * template from a canonical document, which holds the envelope fields plus the camel-cased event
 * payload under data.
 */
using System.Text.Json.Nodes;
using CYVITIX.Integration.Core.Webhook;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Tests;

public sealed class WebhookTests
{
    /// <summary>
    /// The +02:00 offset lets the render test check that occurredAt comes out converted to UTC,
    /// with 10:00 here becoming 08:00.
    /// </summary>
    private static readonly DateTimeOffset OccurredAt = new(2026, 12, 1, 10, 0, 0, TimeSpan.FromHours(2));

    /// <summary>
    /// Compares parsed JSON structurally rather than as text, and reports the actual JSON string
    /// when the comparison fails.
    /// </summary>
    private static void AssertJson(string expected, JsonNode? actual) =>
        Assert.True(JsonNode.DeepEquals(JsonNode.Parse(expected), actual), actual?.ToJsonString());

    [Fact]
    public void Catalog_holds_one_entry_per_published_event_at_the_current_version()
    {
        var all = WebhookEventPayloadCatalog.All;
        Assert.Equal(18, all.Count);
        Assert.Equal(BusinessEventType.CallStarted, all[0].EventType);
        Assert.DoesNotContain(all, x => x.EventType == BusinessEventType.EntityCreated);
        // Every entry begins with the same four envelope selectors, in this order.
        Assert.All(all, x => Assert.Equal(["$.eventId", "$.eventType", "$.occurredAt", "$.tenantId"], x.Fields.Take(4).Select(f => f.Selector)));
        Assert.Equal("$.data.userEmail", WebhookEventPayloadCatalog.GetRequired(BusinessEventType.RecordingReady).Fields[^1].Selector);
        // Only version 1 is catalogued for CallEnded, so asking for version 2 finds nothing.
        Assert.False(WebhookEventPayloadCatalog.TryGet(BusinessEventType.CallEnded, 2, out _));
        Assert.Throws<InvalidOperationException>(() => WebhookEventPayloadCatalog.GetRequired(BusinessEventType.EntityCreated));
        // A non-blank template is returned unchanged, without validation.
        Assert.Equal("{\"x\":1}", WebhookEventPayloadCatalog.ResolveTemplateJson(BusinessEventType.AlertReceived, 1, "{\"x\":1}"));
        // A whitespace template falls back to a catalog default, and for AlertReceived that is the
        // same text as MessageReceived's default.
        Assert.Equal(WebhookEventPayloadCatalog.GetRequired(BusinessEventType.MessageReceived).DefaultPayloadTemplateJson,
            WebhookEventPayloadCatalog.ResolveTemplateJson(BusinessEventType.AlertReceived, 1, " "));
    }

    [Theory]
    [InlineData(" ", null)]
    [InlineData("{\"id\":\"$.data.callId\",\"fixed\":[1,\"text\",{\"when\":\"$.occurredAt\"}]}", null)]
    [InlineData("{\"x\":\"$.data.secret\"}", "Selector '$.data.secret' is not allowlisted for this event.")]
    [InlineData("{\"x\":\"$.data[0]\"}", "Selector '$.data[0]' uses unsupported JSONPath syntax. Use exact catalog selectors only.")]
    [InlineData("[\"$.data.callId\"]", "Payload template root must be a JSON object.")]
    public void Templates_are_refused_for_selectors_outside_the_catalog_and_non_object_roots(string template, string? error)
    {
        // Strings that do not start with "$." are copied as literals, as are numbers and arrays. A
        // selector must match a catalog entry exactly, and bracket indexing counts as unsupported
        // syntax rather than an unknown selector.
        var result = WebhookPayloadTemplateRenderer.Validate(BusinessEventType.CallEnded, 1, template);
        Assert.Equal((error is null, error), (result.IsValid, result.Error));
    }

    [Fact]
    public void Templates_are_refused_past_their_size_depth_node_and_version_limits()
    {
        string Error(string template, int version = 1) => WebhookPayloadTemplateRenderer.Validate(BusinessEventType.CallEnded, version, template).Error ?? "";

        // Six characters of prefix, 16380 characters of a's and two closing characters make 16388,
        // which is over 16384.
        Assert.Equal("Payload template exceeds 16384 characters.", Error("{\"x\":\"" + new string('a', 16380) + "\"}"));
        Assert.Equal("Unsupported event version 2 for CallEnded.", Error("{}", version: 2));
        Assert.StartsWith("Payload template is not valid JSON: ", Error("{\"x\":"));
        // A repeated property name is reported as a JSON parse error rather than as a selector
        // error.
        Assert.StartsWith("Payload template is not valid JSON: ", Error("{\"x\":\"$.eventId\",\"x\":\"$.tenantId\"}"));
        // Nested(8) yields eight objects wrapped around the value 1, which is exactly the depth
        // limit, while Nested(9) is one level too deep.
        string Nested(int depth) => string.Concat(Enumerable.Repeat("{\"a\":", depth)) + "1" + new string('}', depth);
        Assert.Equal("", Error(Nested(8)));
        Assert.Equal("Payload template exceeds max depth of 8.", Error(Nested(9)));
        // Nodes are the root object, the array and each array value: 1 + 1 + 198 = 200 passes,
        // while 199 values make 201 and fail.
        string Wide(int values) => "{\"a\":[" + string.Join(",", Enumerable.Repeat("1", values)) + "]}";
        Assert.Equal("", Error(Wide(198)));
        Assert.Equal("Payload template exceeds 200 nodes.", Error(Wide(199)));
        // ValidateOrThrow raises the same message that Validate reports as an error.
        Assert.Equal("Selector '$.tenant' is not allowlisted for this event.",
            Assert.Throws<InvalidOperationException>(() => WebhookPayloadTemplateRenderer.ValidateOrThrow(BusinessEventType.CallEnded, 1, "{\"t\":\"$.tenant\"}")).Message);
    }

    [Fact]
    public void Render_fills_the_default_template_from_the_camel_cased_payload()
    {
        // The blank template selects the catalog default, and PascalCase payload keys become
        // camelCase before lookup.
        var rendered = WebhookPayloadTemplateRenderer.Render(BusinessEventType.CallEnded, 1, "tenant-1", "evt-1", OccurredAt,
            "{\"CallId\":\"c1\",\"Direction\":\"Outbound\",\"DurationSeconds\":125}", " ");

        Assert.Equal("c1", (string?)rendered["callId"]);
        Assert.Equal(125, (int?)rendered["durationSeconds"]);
        // A selector with no matching payload value still emits its key, with a null value.
        Assert.True(rendered.ContainsKey("fromNumber"));
        Assert.Null(rendered["fromNumber"]);
        // The default CallEnded template leaves out the envelope eventId.
        Assert.False(rendered.ContainsKey("eventId"));
    }

    [Fact]
    public void Render_fills_a_tenant_template_from_the_envelope_and_nested_data()
    {
        const string template = "{\"event\":\"$.eventType\",\"at\":\"$.occurredAt\",\"call\":{\"id\":\"$.data.callId\",\"tags\":[\"fixed\",\"$.data.direction\",7]},\"source\":\"pbx\"}";
        var rendered = WebhookPayloadTemplateRenderer.Render(BusinessEventType.CallEnded, 1, "tenant-1", "evt-1", OccurredAt, "{\"CallId\":\"c1\"}", template);

        // occurredAt renders in round-trip format in UTC. A missing selector inside an array
        // becomes null, and literals such as "fixed", 7 and "pbx" pass through unchanged.
        AssertJson("{\"event\":\"CallEnded\",\"at\":\"2026-12-01T08:00:00.0000000+00:00\",\"call\":{\"id\":\"c1\",\"tags\":[\"fixed\",null,7]},\"source\":\"pbx\"}", rendered);
        Assert.Throws<InvalidOperationException>(() => WebhookPayloadTemplateRenderer.Render(BusinessEventType.CallEnded, 1, "t", "e", OccurredAt, "{}", "{\"x\":\"$.data.secret\"}"));
    }

    [Fact]
    public void Canonical_document_camel_cases_nested_keys_and_falls_back_to_empty_data()
    {
        var document = WebhookPayloadTemplateRenderer.BuildCanonicalDocument(BusinessEventType.ContactCreated, "tenant-1", "evt-1", OccurredAt,
            "{\"Contact\":{\"FirstName\":\"Jo\",\"Phones\":[{\"Number\":\"+441\"}]},\"URL\":\"u\",\"email\":\"e\"}");
        // Only the first character of each key is lowercased, so "URL" becomes "uRL". The rule
        // applies inside nested objects and array elements.
        AssertJson("{\"contact\":{\"firstName\":\"Jo\",\"phones\":[{\"number\":\"+441\"}]},\"uRL\":\"u\",\"email\":\"e\"}", document["data"]);
        Assert.Equal(("evt-1", "ContactCreated", "tenant-1"), ((string?)document["eventId"], (string?)document["eventType"], (string?)document["tenantId"]));

        // Empty, null, non-object and unparsable payloads all produce an empty data object.
        foreach (var payload in new[] { "", "{}", "null", "{not json" })
            Assert.Equal("{}", WebhookPayloadTemplateRenderer.BuildCanonicalDocument(BusinessEventType.ContactCreated, "t", "e", OccurredAt, payload)["data"]!.ToJsonString());
        // A top-level array is kept as data with its keys unchanged.
        Assert.Equal("[{\"A\":1}]", WebhookPayloadTemplateRenderer.BuildCanonicalDocument(BusinessEventType.ContactCreated, "t", "e", OccurredAt, "[{\"A\":1}]")["data"]!.ToJsonString());
    }
}
