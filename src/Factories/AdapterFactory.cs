/*
 * Indexes the registered integration adapters by code, ignoring case, and returns the one matching
 * a requested code; an unknown code throws InvalidOperationException.
 */
using CYVITIX.Integration.Core.Contracts;

namespace CYVITIX.Integration.Core.Factories;

public sealed class AdapterFactory : IAdapterFactory
{
    private readonly IReadOnlyDictionary<string, IIntegrationAdapter> _adapters;

    public AdapterFactory(IEnumerable<IIntegrationAdapter> adapters)
    {
        // ToDictionary throws ArgumentException if two adapters share a code ignoring case, for
        // example "crm" and "CRM".
        _adapters = adapters.ToDictionary(a => a.Code, StringComparer.OrdinalIgnoreCase);
    }

    public IIntegrationAdapter Resolve(string code)
    {
        if (_adapters.TryGetValue(code, out var a)) return a;
        throw new InvalidOperationException($"No integration adapter registered for code '{code}'.");
    }
}
