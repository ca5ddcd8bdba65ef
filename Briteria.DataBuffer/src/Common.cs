/*
 * Shared delegate types for progress popups and background completion, plus a helper that returns
 * the member name used in a lambda.
 */
using System;
using System.Linq.Expressions;

namespace Briteria.DataBuffer
{
    public static class Common
    {
        public delegate void changeMessageInPopUp(string title, string message, int? percentageCompletion, bool isCancelable = true);

        public delegate void HidePopup();

        public delegate void ReturnFromBackground(string path,int? ID = null, int? perc = null);
        public static string GetPropertyName(Expression<Func<object>> exp)
        {
            String propertyName = String.Empty;

            MemberExpression memberExpression = exp.Body as MemberExpression;

            // Value-type members are boxed to object, which wraps the access in a Convert node;
            // e.g. () => item.Count yields "Count".
            if (memberExpression == null)
            {
                memberExpression = ((UnaryExpression)exp.Body).Operand as MemberExpression;
            }
            return memberExpression.Member.Name;
        }
    }
}
