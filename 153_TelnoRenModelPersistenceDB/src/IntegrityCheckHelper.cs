using System;
using System.Data;
using System.Diagnostics;
using System.Text;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.DB
{
    public class IntegrityCheckHelper : IDisposable
    {
        private readonly NativeDB nativeDB;
        /// <summary>
        /// These initial values are always overwritten by the constructor from the debug settings.
        /// </summary>
        private readonly bool DoPostIntegrityCheck = true;
        private readonly bool DoPreIntegrityCheck = true;
        private readonly bool DoMethodLogging = true;
        private readonly string _methodName = "";

        public IntegrityCheckHelper(NativeDB ndb)
        {
            nativeDB = ndb;
            DoPreIntegrityCheck = SettingsModel.Instance.Debug.UseRepositoryIntegrityCheck;
            DoPostIntegrityCheck = SettingsModel.Instance.Debug.UseRepositoryIntegrityCheck;
            DoMethodLogging = SettingsModel.Instance.Debug.UseRepositoryMethodLogging;

            if (DoMethodLogging)
            {
                var st = new StackTrace();
                // Frame 1 is the method that constructed this helper, so the log and the check
                // tags name the caller.
                _methodName = st.GetFrame(1).GetMethod().Name;
                Log.Model.Debug("TelnoRenRepository." + _methodName);
            }

            if (DoPreIntegrityCheck)
            {
                DoIntegrityCheck(nativeDB, "pre " + _methodName);
            }
        }

        /// <summary>
        /// Opens its own connection for the file and disposes it after the check; the result is
        /// that of the NativeDB overload.
        /// </summary>
        public static bool DoIntegrityCheck(string filepath, string debugTag)
        {
            var dataSourcePath = TelnoRenDB.GetDataSourceStr(filepath, false, false, false);
            bool result;
            using (var db = new NativeDB())
            {
                db.Connect(dataSourcePath);
                result = DoIntegrityCheck(db, debugTag);
            }

            return result;
        }

        /// <summary>
        /// Returns false without querying when the connection is not open. SQLite returns a single
        /// row "ok" for a sound file and otherwise one row per problem; these rows are joined with
        /// tabs into the error log. A query exception sets the result to false, is logged in
        /// finally, and is then rethrown.
        /// </summary>
        public static bool DoIntegrityCheck(NativeDB ndb, string debugTag)
        {
            if (!ndb.Connected)
            {
                Log.Model.Warn("Unable to do integrity check. Could not connect to DB");
                return false;
            }

            var result = true;
            var errors = new StringBuilder();

            try
            {
                DataTable table = ndb.GetDataTable("PRAGMA integrity_check");
                if ((string)table.Rows[0]["integrity_check"] != "ok")
                {
                    result = false;

                    foreach (DataRow row in table.Rows)
                    {
                        foreach (object item in row.ItemArray)
                        {
                            errors.Append("\t" + item);
                        }
                    }
                }
            }
            catch(Exception)
            {
                result = false;
                throw;
            }
            
            finally
            {
                if (!result)
                    Log.Model.Error("TelnoRenRepository.DoIntegrityCheck FAILED on " + debugTag + "!" + errors);
            }

            return result;
        }

        /// <summary>
        /// Does not close or dispose nativeDB; the caller still owns that connection.
        /// </summary>
        public void Dispose()
        {
            if (DoPostIntegrityCheck)
            {
                DoIntegrityCheck(nativeDB, "post " + _methodName);
            }
        }
    }
}
