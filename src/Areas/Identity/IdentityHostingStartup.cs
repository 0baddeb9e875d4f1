/*
 * Registers an assembly-level hosting startup whose Configure hook adds a service-configuration
 * callback that registers nothing.
 */
using Microsoft.AspNetCore.Hosting;

[assembly: HostingStartup(typeof(Master.Areas.Identity.IdentityHostingStartup))]

namespace Master.Areas.Identity;

public class IdentityHostingStartup : IHostingStartup
{
    public void Configure(IWebHostBuilder builder)
    {
        builder.ConfigureServices((context, services) => { });
    }
}
