// Part of the console stand-in for the phone (see Program.cs): what each platform gives
// Xamarin.Forms to find the views a RelativeLayout constraint expression reads (the views it
// then follows for layout).
using System.Collections.Generic;
using System.Linq.Expressions;
using Xamarin.Forms.Internals;

namespace Zennetia.NavigationHost
{
    public class HostExpressionSearch : ExpressionVisitor, IExpressionSearch
    {
        readonly List<object> _found = new List<object>();

        public List<T> FindObjects<T>(Expression expression) where T : class
        {
            var search = new HostExpressionSearch();
            if (expression != null) search.Visit(expression);
            var results = new List<T>();
            foreach (var found in search._found)
                if (found is T item && !results.Contains(item)) results.Add(item);
            return results;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression is ConstantExpression || node.Expression == null)
            {
                try
                {
                    _found.Add(Expression.Lambda(node).Compile().DynamicInvoke());
                }
                catch (System.Exception)
                {
                    // A member that can't be read here names no view.
                }
            }
            return base.VisitMember(node);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            if (node.Value != null) _found.Add(node.Value);
            return base.VisitConstant(node);
        }
    }
}
