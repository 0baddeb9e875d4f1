using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Master.Attributes;

/// <summary>
///     Modifies the validation to make it validate null values in a dictionary.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ValueDictionaryRequiredAttribute : ValidationAttribute
{
    /// <summary>
    ///     Initializes a new instance of the RequiredAttribute attribute.<br />
    ///     Sets an error message to let know that the field cannot contain null values.
    /// </summary>
    public ValueDictionaryRequiredAttribute()
        : base(() => "The field '{0}' cannot contain null values.")
    {
    }


    /// <summary>Gets whether the given value is valid</summary>
    /// <param name="value">the value to check.</param>
    /// <returns> true if the value is valid, false otherwise. </returns>
    public override bool IsValid(object? value)
    {
        // Null counts as valid so that this attribute checks only the entries; pairing it with
        // Required is what rejects a null dictionary.
        if (value is null)
        {
            return true;
        }

        // Only non-generic IDictionary values are inspected; any other type passes. An empty
        // dictionary passes.
        if (value is IDictionary dictionary)
        {
            foreach (object? item in dictionary.Values)
            {
                if (item is null)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
