// Stand-in for DirectX.Capture (DirectShow capture library): a DirectShow filter (device) named by
// its moniker. No device is enumerated here, so none is ever made by the library.
namespace DirectX.Capture
{
    public class Filter
    {
        public Filter(string monikerString)
        {
            MonikerString = monikerString;
            Name = monikerString;
        }

        /// <summary>Friendly name of the device.</summary>
        public string Name { get; protected set; }

        /// <summary>Display name of the moniker that identifies the device.</summary>
        public string MonikerString { get; protected set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
