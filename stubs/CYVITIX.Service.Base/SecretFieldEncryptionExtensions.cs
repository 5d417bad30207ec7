// Stand-in for the service base library's registration of secret field encryption.
using CYVITIX.Service.Base.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CYVITIX.Service.Base.Extensions;

public static class SecretFieldEncryptionExtensions
{
    /// <summary>
    /// Registers <see cref="ISecretFieldEncryption"/> over Data Protection with its default key
    /// store; the stand-in reads no settings of its own.
    /// </summary>
    public static IServiceCollection AddSecretFieldEncryption(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddDataProtection();
        services.AddSingleton<ISecretFieldEncryption, SecretFieldEncryption>();
        return services;
    }
}
