using System;
using System.ComponentModel;
using MelraLin.Logging;
using TelnoRen.Utilities.Processes;

namespace TelnoRen.Utilities.BrowserHelper
{
    public sealed class Browser
    {
        private readonly IProcessRunner _runner;
        private readonly ILog? _log;

        private Browser() : this(new ProcessRunner()) { }

        public Browser(IProcessRunner runner) : this(runner, null) { }

        public Browser(IProcessRunner runner, ILog? log)
        {
            _runner = runner ?? throw new ArgumentNullException(nameof(runner));
            _log = log;
        }


        public static bool TryOpenUrl(string url) => new Browser().TryOpenUrlInternal(url);

        public bool TryOpenUrlInternal(string url)
        {
            if (url == null)
                return false;

            try
            {
                if (url.StartsWith("www.", StringComparison.Ordinal))
                    url = "https://" + url;

                var uri = new Uri(url);

                if (uri.IsUnc || uri.IsFile || !uri.IsAbsoluteUri)
                {
                    _log?.Error("Browser.TryOpenUrl(): Only absolute URLs are accepted. " +
                              "String appears to be a file, folder or network location: " + url);
                    return false;
                }

                try
                {
                    _runner.Start(url);
                    return true;
                }
                catch (Win32Exception e)
                {
                    e.Data["url"] = url;
                    _log?.Warn(e, "Browser.TryOpenUrl(): Failed to launch default browser. Falling back to Internet Explorer.");

                    // If this launch also throws, the outer catch logs the error and the method
                    // returns false.
                    _runner.Start("IExplore.exe", uri.AbsoluteUri);
                    return true;
                }
            }
            catch (Exception e)
            {
                e.Data["url"] = url;
                _log?.Error(e, "Browser.TryOpenUrl(): Unexpected error.");
                return false;
            }
        }
    }
}
