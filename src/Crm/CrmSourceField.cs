namespace CYVITIX.Integration.Core.Crm;

/// <summary>
/// One value a field mapping can write into the CRM.
/// </summary>
/// <param name="Key">The dotted source path, eg <c>call.direction</c>.</param>
/// <param name="Label">What the admin sees in the UI, eg "Direction".</param>
/// <param name="Description">A sentence explaining what it contains.</param>
/// <param name="Example">A sample value.</param>
public sealed record CrmSourceField(string Key, string Label, string Description, string Example);
