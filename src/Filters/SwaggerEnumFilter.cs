/*
 * Schema filter that rewrites each enum schema's allowed values as "number: name" strings and sets
 * the example to the numeric value of the first name.
 */
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Linq;

namespace Master.Filters
{
    public class SwaggerEnumFilter : ISchemaFilter
    {
        public void Apply(OpenApiSchema model, SchemaFilterContext context)
        {
            if (!context.Type.IsEnum)
            {
                return;
            }

            model.Enum.Clear();

            string[] enums = Enum.GetNames(context.Type);

            foreach (var n in enums)
            {
                // For enum Color { Red = 1 } the entry is "1: Red"; aliased members give one entry
                // per name.
                model.Enum.Add(new OpenApiString($"{Convert.ToInt64(Enum.Parse(context.Type, n))}: {n}"));
            }

            // Enum.GetNames returns names ordered by their underlying values, so the example is
            // the first value in that order.
            model.Example = new OpenApiInteger(Convert.ToInt32(Enum.Parse(context.Type, enums.First())));
        }
    }
}
