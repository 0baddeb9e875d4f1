/*
 * Expression visitor that swaps each mapped parameter for its replacement expression and leaves
 * unmapped parameters unchanged. ApiAuditStringTemplate uses it to bind property-named parameters
 * to context member accesses.
 */
using System.Linq.Expressions;

namespace Master.Attributes.ApiAudit.Templates;

internal sealed class ParameterReplacer(Dictionary<ParameterExpression, Expression> map) : ExpressionVisitor
{
    private readonly Dictionary<ParameterExpression, Expression> _map = map ?? throw new ArgumentNullException(nameof(map));

    protected override Expression VisitParameter(ParameterExpression node)
    {
        if (node is not null && _map.TryGetValue(node, out Expression? replacement))
        {
            return replacement;
        }

        return base.VisitParameter(node!);
    }
}
