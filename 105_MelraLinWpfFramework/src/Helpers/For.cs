using System;
using System.Linq.Expressions;
using System.Windows;

namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// Provides services that are useful when creating dependency properties.
/// </summary>
/// <typeparam name="TOwner">The class that declares the dependency property.</typeparam>
public static class For<TOwner> where TOwner : DependencyObject
{
    /// <summary>
    /// defaultValue is not used here; the caller's metadata supplies the default.
    /// </summary>
    public static DependencyProperty RegisterWithMetadata<TProperty>(Expression<Func<TOwner, TProperty>> propertyExpression, TProperty defaultValue, FrameworkPropertyMetadata metadata) =>
        DependencyProperty.Register(GetPropertyName(propertyExpression), typeof(TProperty), typeof(TOwner), metadata);

    /// <summary>
    /// Registers a dependency property whose default value is the default of its type.
    /// </summary>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property) =>
        Register(property, default(TProperty)!);

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, and
    /// typed property metadata. 
    /// </summary>
    /// <typeparam name="TProperty">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependenct property.</param>
    /// <param name="defaultValue">The default value of the property.</param>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue) => 
        DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner), new FrameworkPropertyMetadata(defaultValue));

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, typed 
    /// property metadata, and a method that is called after the 
    /// base gets and sets the value.
    /// </summary>
    /// <typeparam name="TProperty">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependenct property.</param>
    /// <param name="defaultValue">The default value of the property.</param>
    /// <param name="callback">A reference to a method that is called when the value of the 
    /// dependency property changes.</param>
    /// <param name="coerce">An application-specific method that coerces the dependency property 
    /// of this type to a new value, based on some knowledge of the current state of the system. 
    /// Pass null to indicate no callback.</param>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue, Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> callback, Func<TOwner, TProperty, TProperty> coerce) =>
        DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner),
            new FrameworkPropertyMetadata(
                defaultValue,
                (o, args) => callback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args)),
                coerce == null ? null : new CoerceValueCallback((o, args) => coerce((TOwner)o, (TProperty)args))));

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, typed 
    /// property metadata, and a method that is called after the 
    /// base gets and sets the value.
    /// </summary>
    /// <typeparam name="TProperty">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependenct property.</param>
    /// <param name="defaultValue">The default value of the property.</param>
    /// <param name="callback">A reference to a method that is called when the value of the 
    /// dependency property changes.</param>
    /// <param name="coerce">An application-specific method that coerces the dependency property 
    /// of this type to a new value, based on some knowledge of the current state of the system. 
    /// Pass null to indicate no callback.</param>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue, Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> callback, Func<TOwner, TProperty, TProperty> coerce, FrameworkPropertyMetadataOptions flags) =>
        DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner),
            new FrameworkPropertyMetadata(
                defaultValue,
                flags,
                new PropertyChangedCallback((o, args) => callback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args))),
                coerce == null ? null : new CoerceValueCallback((o, args) => coerce((TOwner)o, (TProperty)args))));

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, typed 
    /// property metadata, and a method that is called after the 
    /// base gets and sets the value.
    /// </summary>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue, Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> changedCallback) =>
        Register(property, defaultValue, changedCallback, null!, null!);

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, and typed property metadata, value validation callback, 
    /// and a method that is called after the base gets and sets the value.
    /// </summary>
    /// <param name="validateCallback">A reference to the callback method that validates values for the dependency property. 
    /// The validation function provides part of the set and coerce process for a dependency property.</param>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue, Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> changedCallback, Func<TOwner, TProperty, TProperty>? coerceCallback, Func<TProperty, bool>? validateCallback)
    {
        FrameworkPropertyMetadata metadata;
        // A coerce callback is attached only when one is given, so null means WPF applies no
        // coercion.
        if (coerceCallback != null)
        {
            metadata = new FrameworkPropertyMetadata(
                defaultValue,
                (o, args) => changedCallback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args)),
                (o, args) => coerceCallback((TOwner)o, (TProperty)args));
        }
        else 
        {
            metadata = new FrameworkPropertyMetadata(
                defaultValue,
                (o, args) => changedCallback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args)));
        }
        // Without a validate callback WPF accepts any value of the property type.
        if (validateCallback != null)
            return DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner), metadata, o => validateCallback((TProperty)o));
        else
            return DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner), metadata);
    }

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, typed property metadata, value validation callback, 
    /// and a method that is called after the base gets and sets the value.
    /// </summary>
    /// <typeparam name="TProperty">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependenct property.</param>
    /// <param name="defaultValue">The default value of the property.</param>
    /// <param name="flags">Flags that influence the parent element’s property system behavior 
    /// with regard to this property.</param>
    /// <param name="changedCallback">A reference to a method that will be called after the 
    /// property value has been invalidated, and which is invoked after the base gets and sets 
    /// the value.</param>
    /// <param name="coerceCallback">A reference to a method that is notified once a value is set for the property, 
    /// just prior to that change being completed. This method allows an opportunity for dependency properties to specify hard limiting values.</param>
    /// <param name="validateCallback">A reference to delegate that is used to validate values for the dependency property.</param>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue, FrameworkPropertyMetadataOptions flags, Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> changedCallback, Func<TOwner, TProperty, TProperty>? coerceCallback = null!, Func<TProperty, bool>? validateCallback = null!)
    {
        FrameworkPropertyMetadata metadata;
        // Same as the unflagged overload, but with flags such as AffectsRender carried into the
        // metadata.
        if (coerceCallback != null)
        {
            metadata = new FrameworkPropertyMetadata(
                defaultValue,
                flags,
                new PropertyChangedCallback((o, args) => changedCallback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args))),
                new CoerceValueCallback((o, args) => coerceCallback((TOwner)o, (TProperty)args)));
        }
        else
        {
            metadata = new FrameworkPropertyMetadata(
                defaultValue,
                flags,
                new PropertyChangedCallback((o, args) => changedCallback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args))));
        }
        // Validation runs on the default value during registration as well, so the default must
        // pass it.
        if (validateCallback != null)
            return DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner), 
                metadata, o => validateCallback((TProperty)o));
        else
            return DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner), metadata);
    }

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, typed 
    /// property metadata, and property metadata.
    /// </summary>
    /// <typeparam name="TProperty">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependenct property.</param>
    /// <param name="defaultValue">The default value of the property.</param>
    /// <param name="flags">Flags that influence the parent element’s property system behavior 
    /// with regard to this property.</param>
    public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue, FrameworkPropertyMetadataOptions flags) =>
        DependencyProperty.Register(GetName(property), typeof(TProperty), typeof(TOwner),
            new FrameworkPropertyMetadata(defaultValue, flags)
            );

    /// <summary>
    /// Registers an attached property with the specified property name, property type, ownerType, and
    /// typed property metadata
    /// </summary>
    public static DependencyProperty RegisterAttached<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue) =>
        DependencyProperty.RegisterAttached(GetName(property), typeof(TProperty), typeof(TOwner), new FrameworkPropertyMetadata(defaultValue));

    /// <summary>
    /// Registers a dependency property with the specified property name, property type, ownerType, typed
    /// property metadata, and a method that is called after the base gets, sets, and invalidates the value.
    /// </summary>
    /// <typeparam name="TProperty">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependenct property.</param>
    /// <param name="defaultValue">The default value of the property.</param>
    /// <param name="callback">A reference to a method that will be called after the 
    /// property value has been invalidated</param>
    public static DependencyProperty RegisterAttached<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue,
        Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> callback) =>
        DependencyProperty.RegisterAttached(GetName(property), typeof(TProperty), typeof(TOwner),
            new FrameworkPropertyMetadata(
                defaultValue,
                (o, args) => callback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args))));

    /// <summary>
    /// Registers a read-only property with a callback and validation callback
    /// </summary>
    public static DependencyPropertyKey RegisterReadOnly<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue,
        Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> changedCallback, Func<TProperty, bool> validateCallback) =>
        DependencyProperty.RegisterReadOnly(GetName(property), typeof(TProperty), typeof(TOwner),
            new FrameworkPropertyMetadata(
                defaultValue, 
                (o, args) => changedCallback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args))),
            o => validateCallback((TProperty)o));

    /// <summary>
    /// Registers a read-only property with a callback
    /// </summary>
    public static DependencyPropertyKey RegisterReadOnly<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue,
        Action<TOwner, DependencyPropertyChangedEventArgs<TProperty>> changedCallback) =>
        DependencyProperty.RegisterReadOnly(GetName(property), typeof(TProperty), typeof(TOwner),
            new FrameworkPropertyMetadata(
                defaultValue, 
                (o, args) => changedCallback((TOwner)o, new DependencyPropertyChangedEventArgs<TProperty>(args))));

    /// <summary>
    /// Registers a read-only property.
    /// </summary>
    public static DependencyPropertyKey RegisterReadOnly<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue) =>
        DependencyProperty.RegisterReadOnly(GetName(property), typeof(TProperty), typeof(TOwner), new FrameworkPropertyMetadata(defaultValue));

    /// <summary>
    /// The lambda body must be a plain member access such as x =&gt; x.Width; any other shape
    /// throws InvalidCastException. Only the member name is used, so it must match the CLR wrapper
    /// name.
    /// </summary>
    private static string GetName<T>(Expression<Func<TOwner, T>> property)
    {
        var memberExpression = (MemberExpression)property.Body;
        return memberExpression.Member.Name;
    }

    /// <summary>
    /// If required, use this to pass the name of the property to the Register method
    /// </summary>
    /// <typeparam name="T">The type of the dependency property.</typeparam>
    /// <param name="property">A lambda expression that points to a dependency property.</param>
    public static string GetPropertyName<T>(Expression<Func<TOwner, T>> property) => GetName(property);
}

/// <summary>
/// Typed view of WPF's change args; the casts throw if the stored values are not of type T,
/// including null for a value type.
/// </summary>
public struct DependencyPropertyChangedEventArgs<T>
{
    public DependencyPropertyChangedEventArgs(DependencyPropertyChangedEventArgs source)
    {
        Property = source.Property;
        // Boxed values are unboxed or cast here.
        OldValue = (T)source.OldValue;
        NewValue = (T)source.NewValue;
    }

    public T NewValue { get; }
    public T OldValue { get; }
    public DependencyProperty Property { get; }
}

/// <summary>
/// Built from change args, not coerce args; it is not used by the shown registration methods.
/// </summary>
public struct DependencyCoerceValueEventArgs<T>
{
    public DependencyCoerceValueEventArgs(DependencyPropertyChangedEventArgs source)
    {
        Property = source.Property;
        OldValue = (T)source.OldValue;
        NewValue = (T)source.NewValue;
    }

    public T NewValue { get; }
    public T OldValue { get; }
    public DependencyProperty Property { get; }
}
