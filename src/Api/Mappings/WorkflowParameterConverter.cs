/*
 * Turns one API workflow run parameter, given as a name, a type and a string value, into the typed
 * activity parameter for that type. It parses the string where the type needs it and throws when
 * the type is unhandled or the value does not parse.
 */
using AutoMapper;
using EVVIVIO.Master.Contracts.Requests.V2.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Exceptions;
using System;
using System.Globalization;

namespace Master.Api.Mappings;

public class WorkflowParameterConverter : 
    ITypeConverter<WorkflowRunParameterApiItem, ActivityParameter>
{
    public ActivityParameter Convert(
        WorkflowRunParameterApiItem source,
        ActivityParameter destination,
        ResolutionContext context)
    {
        switch (source.Type)
        {
            case WorkflowRunParameter.Text:
                return new ActivityParameter.PlainTextParameter(source.Name)
                {
                    Value = source.Value
                };

            case WorkflowRunParameter.Number:
                // Only whole numbers in int range parse, so "42" gives 42 while "4.2" or an empty
                // value falls through to the throw below.
                if (int.TryParse(source.Value, out int intValue))
                {
                    return new ActivityParameter.PlainNumberParameter(source.Name)
                    {
                        Value = intValue
                    };
                }
                break;

            case WorkflowRunParameter.Boolean:
                // bool.TryParse accepts "true" or "false" in any letter case, while "1" or "yes"
                // fail.
                if (bool.TryParse(source.Value, out bool boolValue))
                {
                    return new ActivityParameter.BooleanParameter(source.Name)
                    {
                        Value = boolValue
                    };
                }
                break;

            case WorkflowRunParameter.DateTime:
                // The exact pattern requires milliseconds and allows no time zone, so a value
                // without the ".fff" part fails.
                if (DateTime.TryParseExact(source.Value, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime datetimeValue))
                {
                    return new ActivityParameter.DateTimeParameter(source.Name)
                    {
                        Value = datetimeValue
                    };
                }
                break;
        }

        // Reached by failed parses and by any type that no case handles.
        throw new WorkflowStartingException("Invalid parameter type");
    }
}
