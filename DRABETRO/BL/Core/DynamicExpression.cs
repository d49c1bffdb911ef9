using System;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Parses the formulas of the answers into lambdas over the object they are read in.
    /// </summary>
    public static class DynamicExpression
    {
        /// <summary>
        /// A lambda of one parameter, of the type of <paramref name="context"/>, whose members the
        /// formula names directly, giving <paramref name="resultType"/>.
        /// </summary>
        public static LambdaExpression ParseLambda(object context, Type resultType, string expression)
        {
            // The parameter type is the runtime type of context, not its declared type. A null
            // context throws before any parsing.
            return DynamicExpressionParser.ParseLambda(context.GetType(), resultType, expression);
        }
    }
}
