// Stand-in for Microsoft.Deployment.WindowsInstaller (WiX 3 DTF): the session an installer host hands
// to a custom action. There is no MSI engine behind it: it holds the installer properties and keeps
// the lines the action logs.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<string> _log = new List<string>();

        /// <summary>
        /// An installer property; one that is not set reads as the empty string, as in Windows Installer.
        /// </summary>
        public string this[string property]
        {
            get
            {
                if (property == null) throw new ArgumentNullException(nameof(property));
                return _properties.TryGetValue(property, out var value) ? value : string.Empty;
            }
            set
            {
                if (property == null) throw new ArgumentNullException(nameof(property));
                _properties[property] = value ?? string.Empty;
            }
        }

        /// <summary>
        /// The lines written to the install log, oldest first.
        /// </summary>
        public IReadOnlyList<string> LogLines => _log;

        public void Log(string msg)
        {
            _log.Add(msg ?? string.Empty);
        }

        public void Log(string format, params object[] args)
        {
            _log.Add(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
