namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
    public class DataBoxCOGDebugViewDesignVM : IDataBoxCOGDebugViewVM
    {
        public DataBoxCOGDebugViewDesignVM()
        {
            // The value 5 sits inside the 1 to 256 range, which steps by 1.
            PressureColorLevels = new SettingsEntryMinMaxValueVM<uint>
            {
                Enabled = true,
                Increment = 1,
                Max = 256,
                Min = 1,
                Value = 5,
            };

            UseCustomPressureShaderColorLevels = true;
            UseCustomPressureShaderBlurSize = true;
            DisablePressureShaderColorStep = true;
            DisablePressureShaderBlurStep = true;

            DisablePressureShader = true;

            CustomPressureShaderBlurSize = 21;
            CustomPressureShaderColorLevels = 7;
        }


        public SettingsEntryMinMaxValueVM<uint> PressureColorLevels { get; set; }
        public bool DisablePressureShader { get; set; }
        public bool DisablePressureShaderColorStep { get; set; }
        public bool UseCustomPressureShaderColorLevels { get; set; }
        public uint CustomPressureShaderColorLevels { get; set; }
        public uint CustomPressureShaderBlurSize { get; set; }
        public bool DisablePressureShaderBlurStep { get; set; }
        public bool UseCustomPressureShaderBlurSize { get; set; }

    }
}
