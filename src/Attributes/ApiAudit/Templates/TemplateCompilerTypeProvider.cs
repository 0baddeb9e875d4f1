/*
 * Supplies Dynamic LINQ with the set of types that template expressions may use, gathered by
 * walking the type graph of ApiAuditContext. GetSwitch and GetObjectTypes call each other
 * recursively, collecting property types, method return and parameter types, element types,
 * generic arguments, interfaces and base types other than object. The shared HashSet stops types
 * from being revisited. The depth drops by one per level, so with the default of 16, types more
 * than 16 steps away from the context are left out.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.CustomTypeProviders;

namespace Master.Attributes.ApiAudit.Templates;

internal sealed class TemplateCompilerTypeProvider : DefaultDynamicLinqCustomTypeProvider
{
    private static readonly Type[] _additionalTypes = [];

    public TemplateCompilerTypeProvider(ParsingConfig config) : base(config, GetTypes(typeof(ApiAuditContext)).ToList(), true) { }

    private static HashSet<Type> GetTypes(Type contextType, int depth = 16)
    {
        HashSet<Type> types = [];

        GetSwitch(types, contextType, depth);

        foreach (Type type in _additionalTypes)
        {
            GetSwitch(types, type, depth);
        }

        return types;
    }

    private static void GetSwitch(HashSet<Type> types, Type type, int depth = 16)
    {
        // Types with no assembly-qualified name, such as open generic parameters like T, are
        // skipped.
        if (depth < 0 || types.Contains(type) || type.AssemblyQualifiedName is null)
        {
            return;
        }

        types.Add(type);

        GetObjectTypes(types, type, depth - 1);
    }

    private static void GetObjectTypes(HashSet<Type> types, Type type, int depth = 16)
    {
        foreach (var prop in type.GetProperties())
        {
            GetSwitch(types, prop.PropertyType, depth);
        }

        foreach (var method in type.GetMethods())
        {
            GetSwitch(types, method.ReturnType, depth);

            foreach (var param in method.GetParameters())
            {
                GetSwitch(types, param.ParameterType, depth);
            }
        }

        if (type.HasElementType)
        {
            GetSwitch(types, type.GetElementType()!, depth);
        }

        if (type.IsGenericType)
        {
            foreach (Type arg in type.GetGenericArguments())
            {
                GetSwitch(types, arg, depth);
            }
        }

        foreach (Type iface in type.GetInterfaces())
        {
            GetSwitch(types, iface, depth);
        }

        if (type.BaseType is not null && type.BaseType != typeof(object))
        {
            GetSwitch(types, type.BaseType, depth);
        }
    }
}
