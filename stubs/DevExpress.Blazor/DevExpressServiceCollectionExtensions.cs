// Stand-in for DevExpress Blazor: registers its options; the stand-in components need no service.

using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.Blazor;

public static class DevExpressServiceCollectionExtensions
{
    public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services, Action<DevExpressBlazorOptions> configure)
        => services.Configure(configure);
}
