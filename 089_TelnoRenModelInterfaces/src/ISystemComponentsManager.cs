/*
 * Disposable manager with one call that starts initialising all components.
 */
using System;

namespace TelnoRen.Model.Interfaces;

public interface ISystemComponentsManager : IDisposable
{
    void StartInitAllOfComponents();
}
