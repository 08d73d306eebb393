#region Usings

using System.Linq.Expressions;

#endregion

namespace SylaRa.Core.Helper
{
    /// <summary>
    /// Helper class for C#
    /// </summary>
    internal static class CsharpHelper
    {
        /// <summary>
        /// Gets the name of the variable by expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public static string GetVariableName(LambdaExpression expression)
        {
            // The cast throws unless the lambda body is a member access. For example, x => x.Name
            // gives "Name".
            var info = (MemberExpression)expression.Body;

            return info.Member.Name;
        }
    }
}
