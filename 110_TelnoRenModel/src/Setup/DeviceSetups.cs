/*
 * Holds the observable list of known device setups and which one is current. The first constructor
 * seeds both the list and the current setup with one setup; the second starts empty, and Current
 * stays null until SetCurrent finds a listed id. SetCurrent also records the chosen id as the
 * active layout in the layout settings.
 */
using System.Diagnostics.CodeAnalysis;
using DynamicData;
using MelraLin.Collect;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using UnitsNet;

namespace TelnoRen.Model.Setup;

public sealed class DeviceSetups : IDeviceSetups, IDisposable
{
    public DeviceSetups(DeviceLayoutSettings deviceSettings, DeviceSetup currentSetup)
    {
        _currentDeviceLayout = deviceSettings;
        _current = new(currentSetup);

        _all.Add(currentSetup);
    }

    public DeviceSetups(DeviceLayoutSettings deviceSettings)
    {
        _currentDeviceLayout = deviceSettings;
        _current = default;
    }



    /// <summary>
    /// Disposing twice is harmless; the flag is set in finally, so even if a disposal throws, later
    /// calls return at once.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _current?.Dispose();
            _all.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }


    public IObservableList<DeviceSetup> All
    {
        get { return _all; }
    }



    public IObservablePropertyNotNull<DeviceSetup> Current
    {
        get { return _current; }
    }

    public void AddOrReplace(DeviceSetup setup)
    {
        // Removal and add happen in one edit, so subscribers see a single change set; a replaced
        // setup moves to the end of the list.
        _all.Edit(edit =>
        {
            var existing = edit.FirstOrDefault(x => x.Id == setup.Id);
            if (existing != null)
                edit.Remove(existing);
            edit.Add(setup);
        });
    }

    public void Remove(Guid setupId)
    {
        // Removing the current setup does not clear or change Current.
        var existing = _all.Items.FirstOrDefault(x => x.Id == setupId);
        if (existing != null)
            _all.Remove(existing);
    }

    public void SetCurrent(Guid setupId)
    {
        var newCurrent = _all.Items.FirstOrDefault(x => x.Id == setupId);
        // An id not in the list is ignored, leaving Current and the saved active layout unchanged.
        if (newCurrent == null)
            return;
        // The existing property is updated in place, so anyone holding the object returned by
        // Current before this call gets the new setup.
        if (_current == null)
            _current = new(newCurrent);
        else
            _current.Value = newCurrent;

        _currentDeviceLayout.UpdateAndSaveIfNeeded(
            v => v.ActiveLayoutId,
            setupId
        );
    }

    SourceList<DeviceSetup> _all = new();
    ObservablePropertyNotNull<DeviceSetup>? _current;
    private readonly DeviceLayoutSettings _currentDeviceLayout;
    private bool _isDisposed;
}
