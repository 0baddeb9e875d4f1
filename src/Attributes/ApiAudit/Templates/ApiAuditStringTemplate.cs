/*
 * Turns a string with {expression} placeholders into text for an ApiAuditContext. It rewrites the
 * string into a Dynamic LINQ concatenation expression, compiles that into a delegate and caches
 * it. Delegates are shared per template text in a static concurrent cache and also kept per
 * instance. Each public context property is usable as a bare name, such as {UserDisplay}, and the
 * context itself as Context. Compile and runtime failures come back as error text instead of being
 * thrown.
 */
using System.Collections.Concurrent;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Master.Attributes.ApiAudit.Templates;

public sealed class ApiAuditStringTemplate
{
    private static readonly ConcurrentDictionary<string, Func<ApiAuditContext, string>> _globalCache = [];
    private static readonly Lazy<ParsingConfig> _lazyConfig = new(() =>
    {
        ParsingConfig config = new();

        config.CustomTypeProvider = new TemplateCompilerTypeProvider(config);

        return config;
    });
    /// <summary>
    /// Index 0 is the context itself. The rest mirror its public readable properties in reflection
    /// order, so the parser accepts those names as free identifiers.
    /// </summary>
    private static readonly ParameterExpression[] _parameters = CreateParameterExpressions(typeof(ApiAuditContext));

    private Func<ApiAuditContext, string>? _compiled;

    private string _template = string.Empty;

    public static implicit operator ApiAuditStringTemplate(string template) => new() { _template = template};
    
    public static implicit operator string(ApiAuditStringTemplate template) => template._template;

    public string this[ApiAuditContext Context] => Generate(Context);

    private string Generate(ApiAuditContext ctx)
    {
        // GetOrAdd may run Compile more than once under contention, but only one delegate is kept
        // per text. A failed compile is cached too, as a delegate that returns the error message.
        _compiled ??= _globalCache.GetOrAdd(_template, Compile);
        
        try
        {
            return _compiled(ctx);
        }
        catch (System.Exception ex)
        {
            return $"Template {{{PrepareString(_template)}}} execution error: {ex.Message}";
        }
    }

    private static Func<ApiAuditContext, string> Compile(string template)
    {
        ParsingConfig config = _lazyConfig.Value;
        
        try
        {
            LambdaExpression parsedLambda = DynamicExpressionParser.ParseLambda(config, _parameters, typeof(string), PrepareString(template));

            return CreateWrapper(parsedLambda);
        }
        catch (System.Exception ex)
        {
            return ctx => $"Template {{{PrepareString(template)}}} compilation error: {ex.Message}";
        }

    }

    private static ParameterExpression[] CreateParameterExpressions(Type ctxType)
    {
        List<ParameterExpression> list = [ Expression.Parameter(ctxType, "Context") ];

        foreach (PropertyInfo prop in ctxType.GetProperties())
        {
            if (prop.GetMethod is not null && prop.GetMethod.IsPublic)
            {
                list.Add(Expression.Parameter(prop.PropertyType, prop.Name));
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// The parsed lambda takes one parameter per property. The wrapper replaces each of them with a
    /// member access on a single Context parameter, so the compiled delegate needs only the
    /// context.
    /// </summary>
    private static Func<ApiAuditContext, string> CreateWrapper(LambdaExpression parsedLambda)
    {
        ParameterExpression ctx = Expression.Parameter(typeof(ApiAuditContext), "Context");
        Dictionary<ParameterExpression, Expression> map = new() { [_parameters[0]] = ctx };

        foreach (ParameterExpression param in _parameters[1..])
        {
            map[param] = Expression.PropertyOrField(ctx, param.Name!);
        }

        ParameterReplacer replacer = new(map);
        Expression wrapper = replacer.Visit(parsedLambda.Body);

        return Expression.Lambda<Func<ApiAuditContext, string>>(wrapper, ctx).Compile();
    }

    private static string PrepareString(string text)
    {
        // Wraps the text in quotes, turns each { into '" + (' and each } into ') + "'. For
        // example, 'User {UserDisplay} did' becomes '"User " + (UserDisplay) + " did"'. Doubled
        // braces are shielded with a placeholder character first and come out as single literal
        // braces.
        string preparedText = "\"" + text + "\"";

        return preparedText

        #region Replace Template indexator to inline expression

        .Replace("{{", "\uEEEE")
        .Replace("{", "\" + (")
        .Replace('\uEEEE', '{')
        .Replace("}}", "\uEEEE")
        .Replace("}", ") + \"")
        .Replace('\uEEEE', '}');
        
        #endregion
    }
}
