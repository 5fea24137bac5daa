/*
 * Fills six data-box slots with sample data boxes and marks every slot enabled except A4. Get
 * returns null for any viewport and index, and Dispose does nothing.
 */
using System;
using System.Collections.ObjectModel;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using Unit = System.Reactive.Unit;
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace TelnoRen.ViewModel.Design;

public sealed class DataBoxesDesignVM : ReactiveObject, IDataBoxesVM
{
    public DataBoxesDesignVM()
    {
        // Each slot gets its own data-box instance; A1 and B1 use the same type but hold separate
        // objects.
        DataBoxA1 = new DataBoxSlotDesignVM { DataBox = new DataBoxPressureAndStanceDesignVM() };
        DataBoxA2 = new DataBoxSlotDesignVM { DataBox = new DataBoxSwingDynamicsDesignVM() };
        DataBoxA3 = new DataBoxSlotDesignVM { DataBox = new DataBoxLaunchMonitorDesignVM() };
        DataBoxA4 = new DataBoxSlotDesignVM { DataBox = new DataBoxTorquePlateZDesignVM() };
        DataBoxB1 = new DataBoxSlotDesignVM { DataBox = new DataBoxPressureAndStanceDesignVM() };
        DataBoxB2 = new DataBoxSlotDesignVM { DataBox = new DataBoxForceXDesignVM() };

        DataBoxA1Enabled = true;
        DataBoxA2Enabled = true;
        DataBoxA3Enabled = true;
        // A4 still holds a data box even though its slot is disabled.
        DataBoxA4Enabled = false;
        DataBoxB1Enabled = true;
        DataBoxB2Enabled = true;
    }

    public void Dispose()
    {
        // Do nothing
    }

    public IDataBoxSlotVM DataBoxA1 { get; set; }
    public IDataBoxSlotVM DataBoxA2 { get; set; }
    public IDataBoxSlotVM DataBoxA3 { get; set; }
    public IDataBoxSlotVM DataBoxA4 { get; set; }
    public IDataBoxSlotVM DataBoxB1 { get; set; }
    public IDataBoxSlotVM DataBoxB2 { get; set; }

    /// <summary>
    /// Returns null whatever viewPort and index are passed, so callers must handle a null slot.
    /// </summary>
    public IDataBoxSlotVM Get(ViewPort viewPort, int index)
    {
        return null;
    }

    /// <summary>
    /// These flags are get-only, so the values assigned in the constructor cannot change
    /// afterwards.
    /// </summary>
    public bool DataBoxA1Enabled { get; }
    public bool DataBoxA2Enabled { get; }
    public bool DataBoxA3Enabled { get; }
    public bool DataBoxA4Enabled { get; }
    public bool DataBoxB1Enabled { get; }
    public bool DataBoxB2Enabled { get; }

    public event Action Updated;

    /// <summary>
    /// The constructor does not assign these three members, so they stay null until set.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxEntryVM> AvailableEntries { get; set; }
    public IDataBoxEntryVM SelectedEntry { get; set; }
    public IDataBoxVM DataBox { get; set; }
}
