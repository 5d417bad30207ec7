/*
 * Maps an integration code to the IAuthHandler that serves it.
 */
namespace CYVITIX.Integration.Core.Factories;

public interface IAuthHandlerFactory
{
    CYVITIX.Integration.Core.Contracts.IAuthHandler Resolve(string code);
}
