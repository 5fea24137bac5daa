/*
 * Defines a serializable analysis settings type that adds no members to its base.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    [Serializable]
    public class AnalysisSettings : SettingsFile<AnalysisSettings>
    {
        public AnalysisSettings()
        {
            
        }
    }
}
