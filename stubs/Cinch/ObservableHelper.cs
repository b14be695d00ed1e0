// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Cinch
{
    /// <summary>Builds PropertyChangedEventArgs from a property expression.</summary>
    public static class ObservableHelper
    {
        public static PropertyChangedEventArgs CreateArgs<T>(Expression<Func<T, object>> propertyExpression)
        {
            return new PropertyChangedEventArgs(GetPropertyName(propertyExpression));
        }

        public static string GetPropertyName<T>(Expression<Func<T, object>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression does not name a property.", "propertyExpression");
            return member.Member.Name;
        }
    }
}
