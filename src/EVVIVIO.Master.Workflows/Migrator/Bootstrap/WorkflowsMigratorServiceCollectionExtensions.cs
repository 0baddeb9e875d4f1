using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Workflows.Migrator.Bootstrap;

public static class WorkflowsMigratorServiceCollectionExtensions
{
    /// <summary>
    /// Registers nothing: the workflow tables belong to the one database context, which the
    /// database initializer creates, and the stored activity sequences have a single JSON form that
    /// the engine reads as it is, so there is neither a separate store nor a schema upgrade to run.
    /// </summary>
    public static IServiceCollection RegisterWorkflowsMigrator(this IServiceCollection services) => services;
}
