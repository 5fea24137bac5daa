/*
 * Message types: one asks for the settings menu to open at a given category, and the other carries
 * no data.
 */
using System.Runtime;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Licensing;

namespace TelnoRen.Model.Interfaces.Messages
{
	public class OpenSettingsMenu
	{
		public SettingsCategory CategoryToOpen { get; }

		public OpenSettingsMenu(SettingsCategory categoryToOpen)
		{
			CategoryToOpen = categoryToOpen;
        }
    }

    public class ShowTakeAnalysisWindow
    {
        public ShowTakeAnalysisWindow()
        {
        }
    }
}
