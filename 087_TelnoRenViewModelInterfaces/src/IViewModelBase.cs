using System.ComponentModel;

namespace TelnoRen.ViewModel.Interfaces
{
	/// <summary>
	/// A view model that notifies property changes (implemented by ViewModelBase).
	/// </summary>
	public interface IViewModelBase : INotifyPropertyChanged
	{
	}
}
