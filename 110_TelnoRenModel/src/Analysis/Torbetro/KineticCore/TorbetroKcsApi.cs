/*
 * Exposes the static TorbetroKcs licence and availability calls, and AnalysisModelFactory, through
 * ITorbetroKcsApi as a single lazily created instance.
 */
using System;
using System.Threading.Tasks;
using KineticCore.Models;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public sealed class TorbetroKcsApi : ITorbetroKcsApi
    {
        public static TorbetroKcsApi Instance => Lazy.Value;
        
        private TorbetroKcsApi() { }
        /// <summary>
        /// Checks availability once, without forcing, before returning the licence validation task;
        /// the boolean answer is not used here.
        /// </summary>
        public Task WaitForLicenseValidation()
        {
            IsKcsAvailable(false);
            return TorbetroKcs.WaitForLicenseValidation();
        }

        public bool IsKcsAvailable(bool force = false)
        {
            return TorbetroKcs.IsKcsAvailable(force);
        }
        
        public bool IsValidLicensePresent()
        {
            return AnalysisModelFactory.ValidLicensePresent;
        }

        public IAnalysisModelFactory CreateAnalysisModelFactory()
        {
            return new AnalysisModelFactory();
        }

        #region Lazy<>

        /// <summary>
        /// Lazy&lt;T&gt;'s default thread-safe mode creates only one instance, even if Instance is
        /// first read from several threads at once.
        /// </summary>
        private static readonly Lazy<TorbetroKcsApi> Lazy = new Lazy<TorbetroKcsApi>(() => new TorbetroKcsApi());

        #endregion
    }
}
