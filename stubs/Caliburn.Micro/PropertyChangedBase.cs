// Stand-in for Caliburn.Micro (2.x/3.x API): PropertyChangedBase.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    /// <summary>
    /// A base class that raises PropertyChanged for the property a lambda names.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged with the name of the member in the expression, e.g. () => Connected.</summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            var name = ((MemberExpression)body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
