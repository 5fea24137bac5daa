/*
 * Holds one named on/off option; the name is fixed at construction, and the other flags are plain
 * stored values that raise no change notification.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;
internal sealed class DataBoxOptionDesignVM : IDataBoxOptionBoolVM {
    public DataBoxOptionDesignVM(string name) {
        Name = name;
    }

    private bool _isChecked;
    public bool IsChecked {
        get => _isChecked;
        set => _isChecked = value;
    }
    public bool IsEnabled {
        get; set;
    }
    public string Name {
        get; 
    }
    public bool HasSeparatorAbove {
        get;
        set;
    }
    
}
