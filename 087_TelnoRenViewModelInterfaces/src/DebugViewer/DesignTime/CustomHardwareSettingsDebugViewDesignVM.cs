/*
 * Supplies a hardware-settings debug view with fixed sample values: two values named T1 and T2, a
 * minimum count, a maximum distance in centimeters, two pressure-pad filter switches, and four
 * left and right pad multipliers with a switch that turns them on. Every property is an int,
 * double or bool backed by its own private field and written through the inherited SetValue
 * helper. The constructor assigns through the properties, so its values take the same path as
 * later edits from the view.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
    public class CustomHardwareSettingsDebugViewDesignVM : ViewModelBase, ICustomHardwareSettingsDebugViewVM
    {
        #region Fields

        private int _t1;
        private int _t2;
        private int _maxDistanceCentimeters;
        private int _minCount;
        private bool _useCustomPressurePadFilter;
        private bool _useLiveCustomPressurePadFilter;
        private double _leftPadCenterMultiplier;
        private double _leftPadEdgeMultiplier;
        private double _rightPadCenterMultiplier;
        private double _rightPadEdgeMultiplier;
        private bool _usePressurePadMultipliers;

        #endregion

        #region Constructors

        /// <summary>
        /// Assigns through the properties rather than the fields, so each sample value goes through
        /// SetValue. UseCustomPressurePadFilter and UseLiveCustomPressurePadFilter are not set here
        /// and start false; every other property gets a value.
        /// </summary>
        public CustomHardwareSettingsDebugViewDesignVM()
        {
            T1 = 100;
            T2 = 1200;
            // No setter checks ranges, so zero, negative or very large counts and distances are
            // stored as given.
            MinCount = 1;
            MaxDistanceCentimeters = 10;
            
            // The center multipliers exceed the edge multipliers on both pads here (1.5 vs 1.0
            // left, 2.5 vs 1.5 right), but nothing in the class requires that ordering.
            LeftPadCenterMultiplier = 1.5;
            LeftPadEdgeMultiplier = 1.0;
            RightPadCenterMultiplier = 2.5;
            RightPadEdgeMultiplier = 1.5;
            UsePressurePadMultipliers = true;
        }

        #endregion

        #region Properties

        public int T1
        {
            get
            {
                return _t1;
            }
            set
            {
                // SetValue receives the field by ref so it can store the value itself; every
                // setter in this class follows this same one-line pattern.
                SetValue(ref _t1, value);
            }
        }

        public int T2
        {
            get
            {
                return _t2;
            }
            set
            {
                SetValue(ref _t2, value);
            }
        }

        public int MaxDistanceCentimeters
        {
            get
            {
                return _maxDistanceCentimeters;
            }
            set
            {
                SetValue(ref _maxDistanceCentimeters, value);
            }
        }

        public int MinCount
        {
            get
            {
                return _minCount;
            }
            set
            {
                SetValue(ref _minCount, value);
            }
        }

        public bool UseCustomPressurePadFilter
        {
            get
            {
                return _useCustomPressurePadFilter;
            }
            set
            {
                SetValue(ref _useCustomPressurePadFilter, value);
            }
        }

        public bool UseLiveCustomPressurePadFilter
        {
            get
            {
                return _useLiveCustomPressurePadFilter;
            }
            set
            {
                SetValue(ref _useLiveCustomPressurePadFilter, value);
            }
        }

        public double LeftPadCenterMultiplier
        {
            get
            {
                return _leftPadCenterMultiplier;
            }
            set
            {
                SetValue(ref _leftPadCenterMultiplier, value);
            }
        }

        public double LeftPadEdgeMultiplier
        {
            get
            {
                return _leftPadEdgeMultiplier;
            }
            set
            {
                SetValue(ref _leftPadEdgeMultiplier, value);
            }
        }

        public double RightPadCenterMultiplier
        {
            get
            {
                return _rightPadCenterMultiplier;
            }
            set
            {
                SetValue(ref _rightPadCenterMultiplier, value);
            }
        }

        public double RightPadEdgeMultiplier
        {
            get
            {
                return _rightPadEdgeMultiplier;
            }
            set
            {
                SetValue(ref _rightPadEdgeMultiplier, value);
            }
        }

        public bool UsePressurePadMultipliers
        {
            get
            {
                return _usePressurePadMultipliers;
            }
            set
            {
                SetValue(ref _usePressurePadMultipliers, value);
            }
        }

        #endregion
    }
}
