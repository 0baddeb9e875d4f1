/*
 * Finds, by reflection, every concrete class in the executing assembly that implements
 * ICustomFilterFieldDefinition. It registers each one as a singleton under that interface, and
 * adds a scoped FilterFieldDefinitionProvider for IFilterFieldDefinitionProvider.
 */
using System.Reflection;

using Master.Services.Presentation.Filters;

using Microsoft.Extensions.DependencyInjection;

using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Services.Presentation;

public static class DependencyInjection
{
    public static IServiceCollection RegisterFilterFieldDefinitions(this IServiceCollection services)
    {
        var filterTypes = Assembly.GetExecutingAssembly()
            .GetTypes()
            .Where(x => !x.IsAbstract && x.IsClass && typeof(ICustomFilterFieldDefinition).IsAssignableFrom(x));

        foreach (var filterType in filterTypes)
        {
            // Each class is added as its own registration, so all of them resolve together through
            // IEnumerable<ICustomFilterFieldDefinition>.
            services.Add(new ServiceDescriptor(typeof(ICustomFilterFieldDefinition), filterType, ServiceLifetime.Singleton));
        }

        services.AddScoped<IFilterFieldDefinitionProvider, FilterFieldDefinitionProvider>();

        return services;
    }
}
