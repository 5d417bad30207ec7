using System.Globalization;
using CYVITIX.Integration.Core.Crm;
using CYVITIX.Integration.Core.Enums;
using CYVITIX.Integration.Core.Preferences;
using CYVITIX.Services.Messaging.Integration;

namespace CYVITIX.Integration.Core.Tests;

public sealed class CrmTests
{
    [Theory]
    [InlineData(null, null)]
    [InlineData("Name = 'Select plan' AND (Status__c != 'Closed' OR OrderId__c LIKE 'A%')", null)]
    [InlineData("Name = \"x\"", "Filter can only contain field names, values, quotes, brackets and = != < > LIKE AND OR NOT IN")]
    [InlineData("Name = 'x' -- and", "Filter cannot contain comments")]
    [InlineData("Id IN (SELECT Id FROM Account)", "Filter cannot use SELECT")]
    [InlineData("Name = 'x' order by Name", "Filter cannot use ORDER")]
    [InlineData("(Name = 'x'", "Filter has unbalanced brackets")]
    [InlineData("Name = 'x", "Filter has an unclosed quote")]
    public void Soql_filter_is_accepted_or_refused_with_its_reason(string? filter, string? reason)
    {
        Assert.Equal(reason, SoqlFilterValidator.Validate(filter));
        Assert.Equal(reason is null, SoqlFilterValidator.IsSafe(filter));
    }

    [Fact]
    public void Soql_filter_length_is_capped_after_trimming()
    {
        Assert.Null(SoqlFilterValidator.Validate("  " + new string('a', 500) + "  "));
        Assert.Equal("Filter is too long (max 500 characters)", SoqlFilterValidator.Validate(new string('a', 501)));
    }

    [Fact]
    public void Soql_keywords_are_refused_whatever_the_current_culture()
    {
        InCulture("tr-TR", () => Assert.Equal("Filter cannot use LIMIT", SoqlFilterValidator.Validate("Name = 'x' limit 1")));
    }

    private static void InCulture(string name, Action action)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
        try { action(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    private static CallPayload Call(string? direction = "IncomingCall", string? disposition = "answered", int? duration = 125) => new()
    {
        CallId = "call-1", Direction = direction, Disposition = disposition, DurationSeconds = duration,
        StartedAt = new DateTimeOffset(2026, 11, 30, 23, 15, 0, TimeSpan.FromHours(-2)),
        FromNumber = "+441", ToNumber = "+442", CallerName = "Jane Caller", UserName = "Alex", UserId = "u1", TeamId = "t1",
    };

    [Fact]
    public void Source_fields_resolve_from_a_call_with_phones_following_the_direction()
    {
        Assert.Equal(20, CrmSourceFields.All.Count);
        Assert.True(CrmSourceFields.IsKnown(" CALL.CustomerPhone "));
        Assert.False(CrmSourceFields.IsKnown("call.endedat"));
        Assert.False(CrmSourceFields.IsKnown(null));

        var inbound = Call();
        Assert.Equal(("Inbound", "+441", "+442"), (CrmSourceFields.Resolve("call.direction", inbound), CrmSourceFields.Resolve("call.customerphone", inbound), CrmSourceFields.Resolve("call.agentphone", inbound)));
        var outbound = Call("out");
        Assert.Equal(("Outbound", "+442", "+441"), (CrmSourceFields.Resolve("Call.Direction ", outbound), CrmSourceFields.Resolve("call.customerphone", outbound), CrmSourceFields.Resolve("call.agentphone", outbound)));
        var unknown = Call("sideways");
        Assert.Equal((null, "+441"), (CrmSourceFields.Resolve("call.direction", unknown), CrmSourceFields.Resolve("call.customerphone", unknown)));

        Assert.Equal(125, CrmSourceFields.Resolve("call.durationseconds", inbound));
        InCulture("th-TH", () =>
        {
            Assert.Equal("2026-12-01", CrmSourceFields.Resolve("call.startedat", inbound));
            Assert.Equal("2026-12-01T01:15:00Z", CrmSourceFields.Resolve("call.startedatdatetime", inbound));
        });
        Assert.Null(CrmSourceFields.Resolve("call.endedatdatetime", inbound));
        Assert.Equal("Jane Caller", CrmSourceFields.Resolve("call.contactname", inbound));
        Assert.Null(CrmSourceFields.Resolve("call.unknown", inbound));
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("Voicemail-left", "Voicemail")]
    [InlineData("failed-busy", "Busy")]
    [InlineData("failed", "Failed")]
    [InlineData("cancelled-in-progress", "Canceled")]
    [InlineData("caller-abandoned", "No Answer")]
    [InlineData("in-progress", "In Progress")]
    [InlineData("answered", "Completed")]
    public void Package_call_status_is_derived_from_the_disposition(string disposition, string? status)
    {
        Assert.Equal(status, CrmSourceFields.Resolve("call.callstatus", Call(disposition: disposition)));
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData(" Web ", "MibeRex")]
    [InlineData("salesforce", "MibeRexSF")]
    [InlineData("sim", "RocketCell")]
    [InlineData("phone", "RocketCellCompanionApp")]
    [InlineData("teams", "MS Teams")]
    [InlineData("carrier-pigeon", "MibeRex")]
    public void Package_call_origin_is_derived_from_the_call_medium(string? medium, string? origin)
    {
        var call = Call();
        call.CallMedium = medium;
        Assert.Equal(origin, CrmSourceFields.Resolve("call.callorigin", call));
    }

    [Theory]
    [InlineData("Direction", "Inbound")]
    [InlineData("status", "answered")]
    [InlineData("name", "Jane Caller")]
    [InlineData("from", "+441")]
    [InlineData("to", "+442")]
    [InlineData("duration", "125")]
    [InlineData("agent", "Alex")]
    [InlineData("teamid", "t1")]
    [InlineData("call.userid", "u1")]
    [InlineData("bogus", null)]
    public void Template_tokens_and_their_aliases_resolve_as_text(string token, string? value)
    {
        Assert.Equal(value, CrmSourceFields.ResolveToken(token, Call()));
    }

    [Fact]
    public void Salesforce_call_activity_maps_standard_fields_always_and_package_fields_when_installed()
    {
        var id = Guid.NewGuid();
        var activity = SalesforceDefaultConfig.CreateCallActivity(id);
        Assert.Equal((id, "Task", ActivityKind.Call, OwnerAssignmentMode.MappedAgentElseFallback), (activity.TenantIntegrationId, activity.TargetObjectName, activity.Kind, activity.OwnerMode));
        Assert.All(activity.FieldMappings, m => Assert.Equal(activity.Id, m.CrmActivityConfigId));
        Assert.All(activity.FieldMappings, m => Assert.True(CrmSourceFields.IsKnown(m.SourceField), m.SourceField));
        var byTarget = activity.FieldMappings.ToDictionary(m => m.TargetField);
        Assert.Equal(16, byTarget.Count);
        Assert.All(byTarget.Values, m => Assert.Equal(m.TargetField.StartsWith(SalesforceDefaultConfig.PackageNamespace) ? MappingCondition.PackageInstalled : MappingCondition.Always, m.Condition));

        var subject = byTarget["Subject"];
        Assert.Equal(("template", "{\"template\":\"{Direction} call - {Name}\"}", 255), (subject.Transformation, subject.TransformationArgsJson, subject.MaxLength));
        Assert.Equal((CrmSourceFields.Constant, "Completed", null), (byTarget["Status"].SourceField, byTarget["Status"].ConstantValue, byTarget["Status"].Transformation));
        Assert.Equal(("call.callstatus", null), (byTarget["miberex__CallStatus__c"].SourceField, byTarget["miberex__CallStatus__c"].MaxLength));
        Assert.Equal(50, byTarget["miberex__TeamId__c"].MaxLength);
    }

    [Fact]
    public void Salesforce_lookups_chain_contact_lead_account_per_package_condition()
    {
        var lookups = SalesforceDefaultConfig.CreateLookups(Guid.NewGuid());
        Assert.Equal(
            ["Contact:1:PackageNotInstalled:ProviderIndexedSearch", "Lead:2:PackageNotInstalled:ProviderIndexedSearch", "Account:3:PackageNotInstalled:ProviderIndexedSearch",
             "Contact:1:PackageInstalled:ExactFieldMatch", "Lead:2:PackageInstalled:ExactFieldMatch", "Account:3:PackageInstalled:ExactFieldMatch"],
            lookups.Select(l => $"{l.ObjectName}:{l.Priority}:{l.Condition}:{l.Strategy}"));
        Assert.All(lookups, l => Assert.Equal(l.ObjectName == "Lead" ? "IsConverted = false" : null, l.AdditionalFilter));
        Assert.All(lookups, l => Assert.True(SoqlFilterValidator.IsSafe(l.AdditionalFilter)));
        Assert.All(lookups, l => Assert.Equal(Enumerable.Range(1, l.PhoneFields.Count), l.PhoneFields.Select(f => f.Priority)));
        Assert.All(lookups.SelectMany(l => l.PhoneFields.Select(f => (l, f))), x => Assert.Equal(x.l.Id, x.f.CrmLookupObjectConfigId));
        Assert.Equal(["Phone", "MobilePhone"], lookups[0].PhoneFields.Select(f => f.FieldName));
        var package = lookups[3].PhoneFields.ToList();
        Assert.Equal(4, package.Count);
        Assert.All(package, f => Assert.Equal((PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits), (f.MatchMode, f.Normalization)));
    }

    private static Dictionary<string, string> Prefs(params (string Key, string Value)[] values)
    {
        var prefs = new Dictionary<string, string>(IntegrationPreferenceResolver.DefaultPreferences, StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in values) prefs[key] = value;
        return prefs;
    }

    [Fact]
    public void Default_preferences_sync_answered_calls_either_way_but_not_missed_or_voicemail()
    {
        var defaults = IntegrationPreferenceResolver.DefaultPreferences;
        Assert.True(IntegrationPreferenceResolver.ShouldSyncCall(defaults, Call()));
        Assert.True(IntegrationPreferenceResolver.ShouldSyncCall(defaults, Call("OutgoingCall")));
        Assert.Equal("Call skipped by sync filters (direction, missed or voicemail)", IntegrationPreferenceResolver.GetCallSkipReason(defaults, Call(duration: 0)));
        Assert.False(IntegrationPreferenceResolver.ShouldSyncCall(defaults, Call(disposition: "voicemail")));
        Assert.True(IntegrationPreferenceResolver.IsEnabled(defaults, IntegrationPreferenceKeys.SyncAISummary));
        Assert.False(IntegrationPreferenceResolver.IsEnabled(defaults, IntegrationPreferenceKeys.SyncRecording, defaultValue: true));
    }

    [Fact]
    public void Preference_values_parse_as_flags_and_id_lists()
    {
        var prefs = new Dictionary<string, string> { ["a"] = "YES", ["b"] = "1", ["c"] = "on", ["d"] = " ", ["ids"] = "a1, b2;\r\nc3,,", };
        Assert.Equal([true, true, false, true, false], new[] { "a", "b", "c", "d", "missing" }.Select(k => IntegrationPreferenceResolver.IsEnabled(prefs, k, defaultValue: k == "d")));
        Assert.Equal(["a1", "b2", "c3"], IntegrationPreferenceResolver.ReadIdList(prefs, "ids"));
        Assert.Empty(IntegrationPreferenceResolver.ReadIdList(prefs, "missing"));
    }

    [Fact]
    public void Exclusions_match_agent_team_and_the_routing_target_of_its_own_type()
    {
        var prefs = Prefs(("ExcludedUserIds", "U9, u1"), ("ExcludedTeamIds", "t2;t3"), ("ExcludedQueueIds", "q1"), ("ExcludedRingGroupIds", "r1"));
        string? Reason(Action<CallPayload> change) { var call = Call(disposition: "voicemail"); call.UserId = call.TeamId = null; change(call); return IntegrationPreferenceResolver.GetCallSkipReason(prefs, call); }

        Assert.Equal("Call skipped: agent is excluded from sync", Reason(c => c.UserId = " U1 "));
        Assert.Equal("Call skipped: team is excluded from sync", Reason(c => c.TransferredToTeamId = "t2"));
        Assert.Equal("Call skipped: team is excluded from sync", Reason(c => (c.RoutingTargetType, c.RoutingTargetId) = ("team", "t3")));
        Assert.Equal("Call skipped: queue is excluded from sync", Reason(c => (c.RoutingTargetType, c.RoutingTargetId) = ("Queue", "q1")));
        Assert.Equal("Call skipped: ring group is excluded from sync", Reason(c => (c.RoutingTargetType, c.RoutingTargetId) = ("RingGroup", "r1")));
        Assert.Equal("Call skipped by sync filters (direction, missed or voicemail)", Reason(c => (c.RoutingTargetType, c.RoutingTargetId) = ("Queue", "r1")));
        Assert.Null(IntegrationPreferenceResolver.GetExclusionReason(prefs, new CallPayload { UserId = "u2", TeamId = "t1", RoutingTargetType = "Queue", RoutingTargetId = "t2" }));
    }

    [Fact]
    public void Call_filters_apply_voicemail_then_missed_then_direction()
    {
        Assert.True(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncVoicemail", "true")), Call(disposition: "voicemail", duration: 0)));
        Assert.False(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncMissedCalls", "true")), Call(disposition: "voicemail", duration: 0)));
        Assert.True(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncMissedCalls", "true"), ("SyncInboundCalls", "false")), Call(disposition: "caller-abandoned")));
        Assert.False(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncInboundCalls", "false")), Call()));
        Assert.True(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncInboundCalls", "false")), Call("outbound")));
        Assert.False(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncOutboundCalls", "false")), Call("outbound")));
        Assert.True(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncInboundCalls", "false")), Call(null)));
        Assert.False(IntegrationPreferenceResolver.ShouldSyncCall(Prefs(("SyncInboundCalls", "false"), ("SyncOutboundCalls", "no")), Call(null)));
    }

    [Fact]
    public void Logical_objects_resolve_per_provider_and_native_names_pass_through()
    {
        var none = new Dictionary<string, string>();
        Assert.Equal(["Task", "Contact", "Account", "Opportunity"], Resolve(IntegrationCodes.Salesforce, none));
        Assert.Equal(["calls", "contacts", "companies", "deals"], Resolve("HubSpot", none));
        Assert.Equal(["CallEvent", "Contact", "Company", "Opportunity"], Resolve(IntegrationCodes.GenericWebhook, none));
        Assert.Equal(["Activity", "Contact", "Company", "Opportunity"], Resolve("zoho", none));
        Assert.Equal(["Task", "Lead", "Custom__c", "Opportunity"],
            Resolve(IntegrationCodes.Salesforce, new() { ["CallActivityObject"] = " ", ["ContactObject"] = " lead ", ["CompanyObject"] = "Custom__c" }));
        Assert.Equal("contacts", IntegrationPreferenceResolver.ResolveContactObject(IntegrationCodes.HubSpot, new Dictionary<string, string> { ["ContactObject"] = "Lead" }));

        static string[] Resolve(string code, Dictionary<string, string> prefs) =>
        [
            IntegrationPreferenceResolver.ResolveCallActivityObject(code, prefs), IntegrationPreferenceResolver.ResolveContactObject(code, prefs),
            IntegrationPreferenceResolver.ResolveCompanyObject(code, prefs), IntegrationPreferenceResolver.ResolveOpportunityObject(code, prefs),
        ];
    }
}
