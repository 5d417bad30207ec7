/*
 * Indexes the registered auth handlers by code, ignoring case, so Resolve("oauth") and
 * Resolve("OAuth") return the same handler; an unknown code throws InvalidOperationException.
 */
using CYVITIX.Integration.Core.Contracts;

namespace CYVITIX.Integration.Core.Factories;

public sealed class AuthHandlerFactory : IAuthHandlerFactory
{
    private readonly IReadOnlyDictionary<string, IAuthHandler> _handlers;

    public AuthHandlerFactory(IEnumerable<IAuthHandler> handlers)
    {
        // Construction fails with an ArgumentException if two handlers share a code ignoring case.
        _handlers = handlers.ToDictionary(h => h.Code, StringComparer.OrdinalIgnoreCase);
    }

    public IAuthHandler Resolve(string code)
    {
        if (_handlers.TryGetValue(code, out var h)) return h;
        throw new InvalidOperationException($"No auth handler registered for code '{code}'.");
    }
}
