/*
 * Ways a connection authenticates; OAuth2 is zero, the default value.
 */
namespace CYVITIX.Integration.Core.Enums;

public enum AuthenticationType
{
    OAuth2 = 0,
    ApiKey = 1,
    Webhook = 2,
    ClientCredentials = 3
}
