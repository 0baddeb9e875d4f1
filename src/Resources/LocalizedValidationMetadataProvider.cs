/*
 * MVC validation metadata step that makes non-nullable value-type properties implicitly required.
 * It also points any validation attribute without its own message at a localized resource string
 * named after the attribute class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace Master.Resources;

public  class LocalizedValidationMetadataProvider : IValidationMetadataProvider
{
    public void CreateValidationMetadata(ValidationMetadataProviderContext context)
    {
        // Example: an int property gets a RequiredAttribute, while int? and string do not. An
        // existing subclass of RequiredAttribute does not count, since the check compares exact
        // types.
        if (context.Key.ModelType.GetTypeInfo().IsValueType &&
            Nullable.GetUnderlyingType(context.Key.ModelType.GetTypeInfo()) == null &&
            context.ValidationMetadata.ValidatorMetadata.Count(m => m.GetType() == typeof(RequiredAttribute)) == 0)
            context.ValidationMetadata.ValidatorMetadata.Add(new RequiredAttribute());

        foreach (var attribute in context.ValidationMetadata.ValidatorMetadata)
        {
            if (attribute is not ValidationAttribute validationAttribute) 
                continue;
            
            if (validationAttribute.ErrorMessage != null ||
                validationAttribute.ErrorMessageResourceName != null)
                continue;

            var resourceManager = ValidationMessages.ResourceManager;
            var attributeName = validationAttribute.GetType().Name;
            
            // The lookup key is the class name, e.g. "RangeAttribute"; a missing or empty resource
            // leaves the attribute's default message in place.
            if (!string.IsNullOrEmpty(resourceManager.GetString(attributeName)))
            {
                validationAttribute.ErrorMessageResourceType = typeof(ValidationMessages);
                validationAttribute.ErrorMessageResourceName = attributeName;
                validationAttribute.ErrorMessage = null;
            }
        }
    }
}
