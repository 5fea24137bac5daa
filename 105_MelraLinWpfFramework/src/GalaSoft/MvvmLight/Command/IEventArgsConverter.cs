/*
 * Contract mapping a value and a parameter to another object.
 */
namespace GalaSoft.MvvmLight.Command;

public interface IEventArgsConverter
{
    object Convert(object value, object parameter);
}
