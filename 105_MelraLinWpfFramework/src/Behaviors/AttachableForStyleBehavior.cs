/*
 * Lets a style switch a behavior on or off through an attached bool property. Setting
 * IsEnabledForStyle to true on a UIElement adds one new TBehavior to its Interaction behaviors,
 * and setting it to false removes that instance. The self-referencing TBehavior constraint with
 * new() lets the shared change callback build the concrete derived behavior.
 */
using System.Linq;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace MelraLin.WpfFramework.Behaviors;

public class
    AttachableForStyleBehavior<TComponent, TBehavior> : Behavior<TComponent>
    where TComponent : DependencyObject where TBehavior : AttachableForStyleBehavior<TComponent, TBehavior>, new()
{
    public static DependencyProperty IsEnabledForStyleProperty =
        DependencyProperty.RegisterAttached( "IsEnabledForStyle",
            typeof(bool),
            typeof(AttachableForStyleBehavior<TComponent, TBehavior>),
            new FrameworkPropertyMetadata( false, OnIsEnabledForStyleChanged ) );

    public bool IsEnabledForStyle
    {
        get => ( bool )GetValue( IsEnabledForStyleProperty );
        set => SetValue( IsEnabledForStyleProperty, value );
    }

    private static void OnIsEnabledForStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
    {
        // If the property is set on the behavior instance itself, or on any other non-UIElement,
        // the callback stops here and does nothing.
        if( d is not UIElement element )
        {
            return;
        }

        var behaviors = Interaction.GetBehaviors( element );
        // The match is on the exact runtime type, so an attached subclass of TBehavior is not
        // found and does not block the add.
        var existingBehavior = behaviors.FirstOrDefault( b => b.GetType() == typeof(TBehavior) ) as TBehavior;
        if( !( bool )e.NewValue && existingBehavior is not null )
        {
            _ = behaviors.Remove( existingBehavior );
        }
        else if( ( bool )e.NewValue && existingBehavior is null )
        {
            behaviors.Add( new TBehavior() );
        }
    }
}
