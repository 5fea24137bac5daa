// Stand-in for DirectX.Capture (DirectShow capture library): the lists of capture devices. No device is
// enumerated here, so every list is empty.
using System.Collections;
using System.Collections.Generic;

namespace DirectX.Capture
{
    public class Filters
    {
        /// <summary>The video input devices (DirectShow video capture sources).</summary>
        public FilterCollection VideoInputDevices { get; } = new FilterCollection();

        /// <summary>The audio input devices (DirectShow audio capture sources).</summary>
        public FilterCollection AudioInputDevices { get; } = new FilterCollection();
    }

    /// <summary>A list of devices.</summary>
    public class FilterCollection : IEnumerable
    {
        private readonly List<Filter> _filters = new List<Filter>();

        public IEnumerator GetEnumerator()
        {
            return _filters.GetEnumerator();
        }
    }
}
