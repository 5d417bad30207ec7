/*
 * Connect-flow failure derived from InvalidOperationException, so catching that base type also
 * catches it.
 */
namespace CYVITIX.Integration.Core.Contracts;

public sealed class IntegrationConnectException : InvalidOperationException
{
    public IntegrationConnectException(string message, Exception? inner = null) : base(message, inner)
    {
    }
}
