/*
 * Declares a user-interaction logger exposing Start and, through IDisposable, Dispose.
 */
using System;

namespace TelnoRen.Utilities.WPF;

public interface IUserInteractionLogger: IDisposable
{
    void Start();
}
