/*
 * Prints each Autofac resolution to the console as an indented tree. Each registration's Preparing
 * and Activating events are hooked. The shared _depth counter rises on Preparing and falls on
 * Activating, so a dependency built while its consumer resolves prints two dashes deeper. For A
 * depending on B the output is: Resolving A, --Resolving B, --Activating B, Activating A.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using System;
using System.Threading;

namespace MotionCatalyst;

public class AutofacLogRequestModule : Module
{
    private          int         _depth;

    protected override void AttachToComponentRegistration( IComponentRegistryBuilder componentRegistry, IComponentRegistration registration )
    {
        registration.Preparing   += RegistrationOnPreparing;
        registration.Activating  += RegistrationOnActivating;
        
        base.AttachToComponentRegistration( componentRegistry, registration );
    }

    private string GetPrefix()
    {
        return new string( '-', _depth * 2 );
    }

    private void RegistrationOnPreparing( object sender, PreparingEventArgs preparingEventArgs )
    {
        Console.WriteLine( "{0}Resolving  {1}", GetPrefix(), preparingEventArgs.Component.Activator.LimitType );
        Interlocked.Increment( ref _depth );
    }

    private void RegistrationOnActivating( object sender, ActivatingEventArgs<object> activatingEventArgs )
    {
        Interlocked.Decrement( ref _depth );
        Console.WriteLine( "{0}Activating {1}", GetPrefix(), activatingEventArgs.Component.Activator.LimitType );
    }
}
