/*
 * Builds a pressure-and-stance data box whose plate layout holds three entries in a fixed order: a
 * pressure map, center-of-pressure dots and a center trace.
 */
using System.Collections.ObjectModel;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;
public sealed class DataBoxPressureAndStanceDesignVM : BaseDataBoxDesignVM, IDataBoxPressureAndStanceVM {
    public DataBoxPressureAndStanceDesignVM() {

        StanceDetails = new StanceDetailsDesignVM();

        // Created before the list because its Data also feeds the pressure map, so the map and the
        // trace work from the same data.
        var ctVM = new CenterOfPressureTraceDesignVM(CopTraceTypeEnum.Center);

        LayoutEntries = new ReadOnlyObservableCollection<IPlateLayoutEntryVM>(
            new ObservableCollection<IPlateLayoutEntryVM>() {
                new PressureMapDesignVM(ctVM.Data),
                new CenterOfPressureDotsDesignVM(),
                ctVM
            }
        );
        // Rotation is get-only, so this 0 cannot change after construction.
        Rotation = 0;

    }


    public IStanceDetailsVM StanceDetails { get; }

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries { get; }

    public bool IsBusy { get; set; }

    public double Rotation { get; }

    public StanceDetailsDisplayMode StanceDetailsDisplayMode { get; set; }
    public System.Windows.Input.ICommand ChangeStanceDetailsDisplayModeCommand { get; set; }
}
