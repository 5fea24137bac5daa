/*
 * Device settings that add a noise switch, a noise range and a list of VirtualSource objects with
 * the index of the active one. SetSources keeps the index consistent with the list: -1 when the
 * list is null or empty, otherwise 0 when the index is out of range. The copy constructor
 * deep-copies every source. Serialization stores the noise values and the source array under
 * Sources_bin, but not the active index.
 */
using System;
using System.ComponentModel;

namespace ZalreTro
{
    [ClassId("F7376A64-3F98-4a5f-998E-BD9C8A257813")]
    [SerializationVersion(1)]
    public class VirtualDeviceSettings : DeviceSettings
    {
        private VirtualSource[] _sources;
        private int _sourceNum;
        private bool addNoise;

        /// <summary>
        /// VirtualDevice passes this as the noise range, and 0 turns noise off even when AddNoise
        /// is set.
        /// </summary>
        private ushort noiseRange;

        public VirtualDeviceSettings()
            :base()
        {
            this.addNoise = false;
            this.noiseRange = 0;
            SetSources(null);
            // Overrides the -1 that SetSources(null) just set, so a new object has index 0 and no
            // sources; the first AddSource keeps 0 because it is in range.
            _sourceNum = 0;
        }

        protected VirtualDeviceSettings(VirtualDeviceSettings vds)
            :base(vds)
        {
            this.addNoise = vds.addNoise;
            this.noiseRange = vds.noiseRange;
            if (vds.Sources != null)
            {
                // SetSources runs before _sourceNum is copied below, so the original's index wins
                // over any reset SetSources makes.
                SetSources(new VirtualSource[vds.Sources.Length]);
                for (int i = 0; i < Sources.Length; ++i)
                {
                    Sources[i] = vds.Sources[i].getCopy();
                }
            }
            this._sourceNum = vds._sourceNum;
        }

        protected VirtualDeviceSettings(MxSerializationInfo info, MxSerializationType type)
            :base(info, type)
        {
            this.addNoise = info.GetBoolean("AddNoise");
            this.noiseRange = info.GetUInt16("NoiseRange");

            SetSources(info.ContainsName("Sources_bin") ? (VirtualSource[])info.GetValue("Sources_bin") : null);
            // The active index is not stored, so a loaded object starts on the first source, or at
            // -1 when there are none.
            this._sourceNum = (this.Sources == null || this.Sources.Length == 0 ? -1 : 0);
        }

        #region Public properties

        [Category("Device data")]
        [DisplayName("Add Noise")]
        [Description("Whether or not some noise should be added to the frames read.")]
        public bool AddNoise
        {
            get
            {
                return addNoise;
            }

            set
            {
                this.addNoise = value;
            }
        }

        [Category("Device data")]
        [Description("Absolute value of noise that will be added to or subtracted from the frame data will be inside the specified range")]
        [DisplayName("Noise Range")]
        public ushort NoiseRange
        {
            get
            {
                return noiseRange;
            }

            set
            {
                this.noiseRange = value;
            }
        }

        [Browsable(false)]
        public VirtualSource[] Sources
        {
            get
            {
                return this._sources;
            }
        }

        internal void SetSources(VirtualSource[] value)
        {
            this._sources = value;

            if (_sources == null || _sources.Length == 0)
            {
                _sourceNum = -1;
                return;
            }

            if (_sourceNum < 0 || _sourceNum >= _sources.Length)
            {
                _sourceNum = 0;
            }
        }

        [Browsable(false)]
        public int ActiveSourceNum
        {
            get
            {
                return _sourceNum;
            }

            set
            {
                // Rejects negatives and values above Sources.Length with IndexOutOfRangeException.
                if (value < 0 || value > Sources.Length)
                {
                    throw new IndexOutOfRangeException();
                }

                _sourceNum = value;
            }
        }

        [Browsable(false)]
        public VirtualSource ActiveSource
        {
            get
            {
                VirtualSource[] tmp = Sources;

                // An index at or past the end gives null instead of throwing.
                if (_sourceNum < tmp.Length)
                {
                    return tmp[_sourceNum];
                }

                return null;
            }
        }

        #endregion

        #region DeviceSettings Members

        public override AbstractSettings CloneSettings()
        {
            return new VirtualDeviceSettings(this);
        }

        public override void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            base.GetObjectData(info, type);
            info.AddValue("AddNoise", AddNoise);
            info.AddValue("NoiseRange", NoiseRange);
            // These keys must match the serialization constructor: AddNoise, NoiseRange and
            // Sources_bin.
            info.AddValue("Sources_bin", this.Sources);
        }

        #endregion
    }
}
