/*
 * Data for a message box: header, text, the buttons shown and the result chosen, all settable.
 */
using TelnoRen.Model.Interfaces.Messages;

namespace TelnoRen.ViewModel.Interfaces;

public interface IUserChoiceVM
{
    string Header { get; set; }
    string Text { get; set; }
    MessageBoxButton Buttons { get; set; }
    MessageBoxResult Result { get; set; }
}
