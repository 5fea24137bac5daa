/*
 * Binds a PropertyInfo to one target object so that property can be read and written through
 * reflection, typed as TProperty.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace TelnoRen.ViewModel
{
    public class BackingProperty<TProperty>
    {
        public readonly object BackingObject;
        public readonly PropertyInfo Property;

        public BackingProperty(object backingObject, PropertyInfo property)
        {
            BackingObject = backingObject;
            Property = property;
        }

        public BackingProperty(object backingObject, Expression<Func<TProperty>> propertyExpression)
        {
            BackingObject = backingObject;
            // Expects a lambda such as () => obj.Name; a body that is not a member access, or that
            // names a field instead of a property, throws InvalidCastException here.
            Property = (PropertyInfo)((MemberExpression)propertyExpression.Body).Member;
        }

        public void SetValue(TProperty value)
        {
            Property.SetValue(BackingObject, value, null);
        }

        public TProperty GetValue()
        {
            return (TProperty)Property.GetValue(BackingObject, null);
        }
    }
}
