using System.Text.Json;
using CYVITIX.Integration.Core.Entities;
using CYVITIX.Integration.Core.Enums;

namespace CYVITIX.Integration.Core.Crm;

/// <summary>
/// The one configuration every Salesforce install starts from, so provisioning a
/// new tenant doesn't depend on anyone remembering which record to create.
/// </summary>
/// <remarks>
/// <para><b>Package fields</b> (<c>miberex__*</c>) are written as
/// <see cref="MappingCondition.PackageInstalled"/>, so they quietly do nothing on
/// a dev org without the package and start working the moment it's installed.</para>
/// <para><b>Phone lookups</b> are gated the same way: the package's formatted
/// phone fields when it is installed, the standard fields when it isn't.</para>
/// </remarks>
public static class SalesforceDefaultConfig
{
    /// <summary>
    /// Where MibeRex's managed package puts its fields on a customer org.
    /// </summary>
    public const string PackageNamespace = "miberex__";

    /// <summary>
    /// A MibeRex call recorded as a Salesforce <c>Task</c>.
    /// </summary>
    public static CrmActivityConfig CreateCallActivity(Guid tenantIntegrationId)
    {
        var config = new CrmActivityConfig
        {
            Id = Guid.NewGuid(),
            TenantIntegrationId = tenantIntegrationId,
            Kind = ActivityKind.Call,
            TargetObjectName = "Task",
            Enabled = true,
            OwnerMode = OwnerAssignmentMode.MappedAgentElseFallback,
            WriteWhenUnmatched = true,
            AttachRecording = false,
            RecordingDelivery = RecordingDelivery.None,
        };

        // ── Standard, unprefixed — always valid on Task ──

        Map("Subject", "call.direction", template: "{Direction} call - {Name}", maxLength: 255); // Salesforce's cap, truncated deliberately rather than left to error out whole
        // Fixed values rather than derived ones; SkipIfEmpty never drops them because the constant
        // is always set.
        Map("Status", CrmSourceFields.Constant, constant: "Completed");
        Map("Priority", CrmSourceFields.Constant, constant: "Normal");
        Map("TaskSubtype", CrmSourceFields.Constant, constant: "Call");
        // Fed the normalised direction, so it is Inbound, Outbound or Internal, or skipped when
        // the raw direction is unrecognised.
        Map("CallType", "call.direction");
        // Capped at 255, same as Subject.
        Map("CallDisposition", "call.disposition", maxLength: 255);
        Map("CallDurationInSeconds", "call.durationseconds");
        Map("CallObject", "call.callid", maxLength: 255);
        // call.startedat is the date-only form (yyyy-MM-dd, UTC), which suits a date field such as
        // ActivityDate.
        Map("ActivityDate", "call.startedat");

        // ── MibeRex managed package — skipped entirely on a plain org ──
        Map("miberex__ReferenceId__c", "call.callid",
            MappingCondition.PackageInstalled, maxLength: 255);
        // Picklist labels are case-sensitive — see CrmSourceFields
        // (call.callstatus / call.callorigin) for the derivation.
        Map("miberex__CallStatus__c", "call.callstatus",
            MappingCondition.PackageInstalled);
        // Unrecognised call media still resolve to "MibeRex", so this field is only left empty
        // when the payload has no medium.
        Map("miberex__CallOrigin__c", "call.callorigin",
            MappingCondition.PackageInstalled);
        Map("miberex__Customer_Phone__c", "call.customerphone", MappingCondition.PackageInstalled);
        Map("miberex__Agent_Phone__c", "call.agentphone", MappingCondition.PackageInstalled);
        // Agent and team ids are capped at 50 characters.
        Map("miberex__UserId__c", "call.userid", MappingCondition.PackageInstalled, maxLength: 50);
        Map("miberex__TeamId__c", "call.teamid", MappingCondition.PackageInstalled, maxLength: 50);

        return config;

        void Map(string target, string? source, MappingCondition condition = MappingCondition.Always,
            string? constant = null, string? template = null, int? maxLength = null)
        {
            // Every default mapping is enabled and skipped when its resolved value is empty; a
            // template, when given, is stored as JSON like {"template":"..."} under the "template"
            // transformation.
            config.FieldMappings.Add(new CrmFieldMapping
            {
                Id = Guid.NewGuid(),
                CrmActivityConfigId = config.Id,
                TargetField = target,
                SourceField = source,
                ConstantValue = constant,
                Transformation = template is null ? null : "template",
                TransformationArgsJson = template is null ? null : JsonSerializer.Serialize(new { template }),
                Enabled = true,
                SkipIfEmpty = true,
                MaxLength = maxLength,
                Condition = condition,
            });
        }
    }

    /// <summary>
    /// Contact → Lead → Account phone lookups: the standard phone fields when the
    /// package isn't installed, the package's formatted phone fields when it is.
    /// </summary>
    public static List<CrmLookupObjectConfig> CreateLookups(Guid tenantIntegrationId)
    {
        var lookups = new List<CrmLookupObjectConfig>();

        // ── Standard fields — used when the package isn't installed ──
        Lookup("Contact", CrmRecordKind.Person, priority: 1, strategy: PhoneLookupStrategy.ProviderIndexedSearch,
            condition: MappingCondition.PackageNotInstalled,
            phoneFields: [("Phone", PhoneMatchMode.Exact, PhoneNormalizationStrategy.None),
                ("MobilePhone", PhoneMatchMode.Exact, PhoneNormalizationStrategy.None)]);
        // Converted leads are filtered out so a match lands on the live record rather than a
        // converted one.
        Lookup("Lead", CrmRecordKind.Person, priority: 2, strategy: PhoneLookupStrategy.ProviderIndexedSearch,
            condition: MappingCondition.PackageNotInstalled,
            additionalFilter: "IsConverted = false",
            phoneFields: [("Phone", PhoneMatchMode.Exact, PhoneNormalizationStrategy.None),
                ("MobilePhone", PhoneMatchMode.Exact, PhoneNormalizationStrategy.None)]);
        Lookup("Account", CrmRecordKind.Organization, priority: 3, strategy: PhoneLookupStrategy.ProviderIndexedSearch,
            condition: MappingCondition.PackageNotInstalled,
            phoneFields: [("Phone", PhoneMatchMode.Exact, PhoneNormalizationStrategy.None)]);

        // ── Package installed — match the package's formatted phone fields on
        // their trailing digits ──
        Lookup("Contact", CrmRecordKind.Person, priority: 1,
            strategy: PhoneLookupStrategy.ExactFieldMatch, condition: MappingCondition.PackageInstalled,
            phoneFields:
            [
                ("miberex__FormattedPhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits),
                ("miberex__FormattedMobilePhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits),
                ("miberex__FormattedHomePhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits),
                ("miberex__FormattedOtherPhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits),
            ]);
        // Same priority numbers as the standard set; the opposite
        // PackageInstalled/PackageNotInstalled conditions mean only one Contact/Lead/Account chain
        // applies on a given org.
        Lookup("Lead", CrmRecordKind.Person, priority: 2,
            strategy: PhoneLookupStrategy.ExactFieldMatch, condition: MappingCondition.PackageInstalled,
            additionalFilter: "IsConverted = false",
            phoneFields:
            [
                ("miberex__FormattedPhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits),
                ("miberex__FormattedMobilePhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits),
            ]);
        // Accounts are checked last, after Contact and Lead, and with StopOnMatch a person match
        // ends the search before an organisation is tried.
        Lookup("Account", CrmRecordKind.Organization, priority: 3,
            strategy: PhoneLookupStrategy.ExactFieldMatch, condition: MappingCondition.PackageInstalled,
            phoneFields: [("miberex__FormattedPhone__c", PhoneMatchMode.EndsWith, PhoneNormalizationStrategy.LastNDigits)]);

        return lookups;

        CrmLookupObjectConfig Lookup(string objectName, CrmRecordKind kind, int priority,
            PhoneLookupStrategy strategy, MappingCondition condition = MappingCondition.Always,
            string? additionalFilter = null,
            (string Field, PhoneMatchMode Match, PhoneNormalizationStrategy Normalization)[]? phoneFields = null)
        {
            var lookup = new CrmLookupObjectConfig
            {
                Id = Guid.NewGuid(),
                TenantIntegrationId = tenantIntegrationId,
                ObjectName = objectName,
                Kind = kind,
                Enabled = true,
                Priority = priority,
                Strategy = strategy,
                StopOnMatch = true,
                AdditionalFilter = additionalFilter,
                Condition = condition,
            };

            // Field priority follows array order starting at 1, so the first listed phone field is
            // tried first.
            var fieldPriority = 1;
            foreach (var field in phoneFields ?? [])
            {
                lookup.PhoneFields.Add(new CrmLookupFieldConfig
                {
                    Id = Guid.NewGuid(),
                    CrmLookupObjectConfigId = lookup.Id,
                    FieldName = field.Field,
                    Priority = fieldPriority++,
                    MatchMode = field.Match,
                    Normalization = field.Normalization,
                    UseForLookup = true,
                });
            }

            lookups.Add(lookup);
            return lookup;
        }
    }
}
