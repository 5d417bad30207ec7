/*
 * Maps an integration code to the IIntegrationAdapter that serves it.
 */
namespace CYVITIX.Integration.Core.Factories;

public interface IAdapterFactory
{
    CYVITIX.Integration.Core.Contracts.IIntegrationAdapter Resolve(string code);
}
