/*
 * Loads every schema not marked deleted, sorted by name, and deserializes each activity sequence
 * in memory. It keeps the schemas whose workflow or activity parameters refer to the id and
 * returns their ids and names.
 */
using System.Globalization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The workflows (not deleted, of any access group) whose activity or workflow parameters take their
/// value from a record: a parameter of one of the given sources holding the record's id.
/// </summary>
internal static class WorkflowReferences
{
    public static async Task<Dictionary<long, string>> ListAsync(IMasterDatabaseFactory database, long id, params ParameterSourceTypes[] sources)
    {
        var schemas = await database.QueryAsync<WorkflowSchema>(q => q.Where(s => !s.IsDeleted).OrderBy(s => s.Name).ToListAsync());
        return schemas.Where(s =>
            {
                var sequence = ActivitySequenceSerializer.Deserialize(s.ActivitySequence);
                return sequence.Parameters.Concat(sequence.Activities.SelectMany(a => a.Parameters)).Any(p => Refers(p, id, sources));
            })
            .ToDictionary(s => s.Id, s => s.Name);
    }

    /// <summary>
    /// Handles two parameter shapes. A multisource parameter stores text, which is compared with
    /// the id written invariantly (42 as "42"). A selector parameter's generic argument is unknown
    /// here, so its source and value are read by reflection, and only a LongData value equal to the
    /// id matches.
    /// </summary>
    private static bool Refers(ActivityParameter parameter, long id, ParameterSourceTypes[] sources)
    {
        if (parameter is ActivityParameter.MultisourceParameter multisource)
        {
            return sources.Contains(multisource.ValueSourceType) && multisource.Value == id.ToString(CultureInfo.InvariantCulture);
        }

        var type = parameter.GetType();
        return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ActivityParameter.SelectorParameter<>)
            && sources.Contains((ParameterSourceTypes)type.GetProperty("ValueSourceType")!.GetValue(parameter)!)
            && type.GetProperty("Value")!.GetValue(parameter) is SelectorData.LongData data && data.Value == id;
    }
}
