using Fido2NetLib;

namespace Ixletor.Identity;

public static class Fido2ServiceCollectionExtensions
{
    /// <summary>Registers IFido2 with its configuration (as Fido2.AspNet's AddFido2 does; that package is not served).</summary>
    public static IServiceCollection AddFido2(this IServiceCollection services, Action<Fido2Configuration> setupAction)
    {
        var configuration = new Fido2Configuration();
        setupAction(configuration);
        services.AddSingleton(configuration);
        services.AddSingleton<IFido2>(new Fido2NetLib.Fido2(configuration));
        return services;
    }
}
