/*
 * A disposable camera configuration view model whose only operation is Save.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
	public interface ICameraSettingsEntryDebugCamConfigVM
		: IDisposable
	{
		void Save();
	}
}
