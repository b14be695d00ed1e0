/*
 * Turns a lambda that names a property into PropertyChangedEventArgs carrying that property's
 * name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Infusion.DataObjects.Helpers
{
    /// <summary>Builds PropertyChangedEventArgs from a property expression.</summary>
    public static class InfObservableHelper
    {
        public static PropertyChangedEventArgs CreateArgs<T>(Expression<Func<T, object>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            // A value-type property such as an int is boxed to object, which wraps the member
            // access in a Convert UnaryExpression. Unwrapping it reaches the member.
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;
            var member = body as MemberExpression;
            // Any other body, such as a method call, throws an ArgumentException.
            if (member == null)
                throw new ArgumentException("The expression does not name a property.", "propertyExpression");
            return new PropertyChangedEventArgs(member.Member.Name);
        }
    }
}
