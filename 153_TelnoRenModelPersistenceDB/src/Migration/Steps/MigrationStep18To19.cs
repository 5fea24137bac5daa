/*
 * Moves pressure and force plate data out of four database tables into binary files when upgrading
 * the schema from version 18 to 19. For each HardwareData row it rebuilds a PressureData from the
 * sample rows and a ForcePlateData from tab-separated channel text. Each object is serialized next
 * to the row's primary video clip, and the file path is stored in a HardwareData column. The old
 * tables are dropped afterwards. The step runs inside the transaction opened by
 * MigrationStepBase.Migrate, so a parse or serialization error thrown here rolls back all database
 * changes.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    class MigrationStep18To19 : MigrationStepBase
    {
        /// <summary>
        /// With only the source version passed, the base constructor sets the target to 19. VACUUM
        /// is requested because the step drops four tables.
        /// </summary>
        public MigrationStep18To19(NativeDB db)
            : base(db, 18)
        {
            VacuumAfterStep = true;
        }

        protected override void MigrationScript()
        {
            // A fixed culture makes values like "50.4" parse with a dot decimal separator whatever
            // the machine's locale.
            var culture = new CultureInfo("en-US");

            var getAllTakesCommand = @"SELECT HardwareDataID FROM HardwareData";

            DataTable datatable = DB.GetDataTable(getAllTakesCommand);
            // The Take row count serves only as the denominator of the debug message, while
            // counter advances once per HardwareData row.
            DataTable datatableSessions = DB.GetDataTable("SELECT TakeID from Take");
            int countSessions = datatableSessions.Rows.Count;
            int counter = 0;

            // The monitor receives the HardwareData row count. ItemProcessed is called only for
            // rows that reach the end of the loop body, so rows skipped by continue do not advance
            // it.
            using (var progress = new SubstepProgressMonitor(this, datatable.Rows.Count))
            {
                foreach (DataRow step in datatable.Rows)
                {
                    bool hasForcePlateData = false;
                    bool hasPressureData = false;
                    // The HardwareData id is also the key in every old table queried below.
                    object takeId = step["HardwareDataID"];

                    PressureData pressureData = null;
                    ForcePlateData forcePlateData = new ForcePlateData();

                    Log.Model.Debug("Parsing take #" + takeId + " (" + (++counter) + "/" + countSessions + ")");
                    try
                    {
                        // Rows whose id does not parse as an integer are skipped before the id is
                        // concatenated into any SQL.
                        int.Parse(takeId.ToString());
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // PressureData is created on the first sample row only, so it stays null for
                    // takes without samples.
                    DataTable dt = DB.GetDataTable("SELECT * FROM PressureData_Samples Where PressureDataID = " + takeId);
                    if (dt.Rows != null && dt.Rows.Count > 0)
                    {
                        hasPressureData = true;
                        foreach (DataRow row in dt.Rows)
                        {
                            // The blob is deserialized through PressureMapBinder, which accepts
                            // only an int[,] map.
                            var pressureMap = (int[,])ByteArrayToObject((byte[])row["Data"]);
                            var x = decimal.ToDouble((decimal)row["CellSpacingMetersX"]);
                            var y = decimal.ToDouble((decimal)row["CellSpacingMetersY"]);
                            var mapResolution = SIDistance2D.FromMeters(x, y);
                            // The stored tick count becomes the TimeSpan passed to each
                            // PressureSample.
                            var freq = TimeSpan.FromTicks((long)row["TimeStamp"]);
                            if (pressureData == null)
                                pressureData = new PressureData();

                            PressureSample sample = new PressureSample(pressureMap, mapResolution, freq);

                            pressureData.AddData(sample);
                        }
                    }

                    var getForcePlateFullCommand = "SELECT * FROM ForcePlateData Where ForcePlateDataID = " + takeId;
                    var forcePlateFromTake = DB.GetDataTable(getForcePlateFullCommand);
                    if (forcePlateFromTake.Rows == null || forcePlateFromTake.Rows.Count <= 0)
                    {
                        hasForcePlateData = false;
                    }
                    else
                    {
                        hasForcePlateData = true;
                    }

                    if (hasForcePlateData)
                    {
                        // Each plate row overwrites the weight and device type, and the channel
                        // rows are looked up by the same takeId.
                        foreach (DataRow plate in forcePlateFromTake.Rows)
                        {
                            forcePlateData.PersonWeight = decimal.ToDouble((decimal)plate["PersonWeight"]);


                            // The enum is stored as a 64-bit integer, so it is unboxed as long
                            // before the cast.
                            var deviceType = (ForcePlateDeviceType)(long)plate["ForcePlateType"];
                            forcePlateData.ForcePlateType = deviceType;
                            var getChannelData = "SELECT * FROM ForcePlateData_ChannelData Where ChannelDataID = " + takeId;

                            var chData = DB.GetDataTable(getChannelData);
                            foreach (DataRow ch in chData.Rows)
                            {
                                int channel = (int)(long)ch["Channel"];
                                object v = ch["DataVector"];
                                // Channels with a NULL vector are skipped and add nothing to the
                                // ForcePlateData.
                                if (v != null && !(v is DBNull))
                                {
                                    var vectorStr = (string)v;

                                    // Each CRLF-separated line has the form
                                    // "milliseconds<TAB>value kg". For "120\t50.4 kg", "kg" is
                                    // found at index 5, Substring(0,5).Trim() gives "50.4", and
                                    // the sample becomes 50.4 kg at 120 ms.
                                    var entryStrings = vectorStr.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                    var plate1Data = new DataVector();
                                    try
                                    {
                                        foreach (var s in entryStrings)
                                        {
                                            var strColl = s.Split('\t');
                                            if (strColl.Length != 2)
                                                throw new Exception("Bad format of old DB. Expected a single tab character for each force plate channel sample.");

                                            string milliSecondsAsStr = strColl[0];
                                            string valueUnitsStr = strColl[1];

                                            int indexOfUnitsStart = valueUnitsStr.LastIndexOf("kg");
                                            if (indexOfUnitsStart == -1)
                                                throw new Exception("Bad format of old DB. Could not find 'kg' in sample string such as in '50.4 kg'.");

                                            string valueAsString = valueUnitsStr.Substring(0, indexOfUnitsStart).Trim();
                                            double kgValue = Convert.ToDouble(valueAsString, culture);

                                            // Time value in milliseconds.
                                            int timeInMilliseconds = Convert.ToInt32(milliSecondsAsStr, culture);

                                            DataInfo dataInfo = new DataInfo(SIUnitTypes.Kilograms, kgValue, TimeSpan.FromMilliseconds(timeInMilliseconds));
                                            plate1Data.Add(dataInfo);
                                        }
                                        // A channel is added only if every line parses; a bad
                                        // line aborts the step.
                                        forcePlateData.AddData(channel, plate1Data);

                                    }
                                    catch (Exception e1)
                                    {
                                        Log.Model.Error("Invalid value when converting old force plate data." + e1);
                                        // Rethrowing ends MigrationScript, and Migrate then rolls
                                        // back the whole step.
                                        throw;
                                    }
                                }
                            }
                        }
                        // The force plate file is written only if the take has a primary clip.
                        // Otherwise the parsed data is not saved anywhere before the tables are
                        // dropped.
                        var videoClipSql = @"SELECT VideoFilePath FROM VideoClip WHERE HardwareDataID =" + takeId + " AND IsPrimaryClip=1";
                        DataTable allVideoClips = DB.GetDataTable(videoClipSql);
                        if (allVideoClips.Rows.Count > 0)
                        {
                            var videoFromTake = (string)allVideoClips.Rows[0]["VideoFilePath"];
                            // The path is derived from the video path, for example "take1.avi"
                            // becomes "take1 - forceplate.dat".
                            var fpPath = TrimVideoExtension(videoFromTake) + " - forceplate.dat";


                            // Double quotes in the path are doubled so the value stays a single
                            // quoted SQL literal. takeId has already passed the integer check.
                            string updateTakeCommand = "UPDATE HardwareData SET ForcePlateDataFilePath=\"" + fpPath.Replace("\"", "\"\"") + "\" WHERE HardwareDataID = " + takeId;
                            DB.ExecuteNonQuery(updateTakeCommand);
                            // The column is updated before the file is written. If Serialize
                            // throws, the exception reaches Migrate and the update is rolled back
                            // with everything else.
                            Serialize(forcePlateData, fpPath);
                        }
                    }

                    // This follows the same primary-clip lookup and path rule as the force plate
                    // branch, with the " - pressure.dat" suffix.
                    if (hasPressureData == true)
                    {
                        var videoClipSql = @"SELECT VideoFilePath FROM VideoClip WHERE HardwareDataID =" + takeId + " AND IsPrimaryClip=1";
                        DataTable allVideoClips = DB.GetDataTable(videoClipSql);
                        if (allVideoClips.Rows.Count > 0)
                        {
                            var videoFromTake = (string)allVideoClips.Rows[0]["VideoFilePath"];
                            var prPath = TrimVideoExtension(videoFromTake) + " - pressure.dat";


                            string updateTakeCommand = "UPDATE HardwareData SET PressureDataFilePath=\"" + prPath.Replace("\"", "\"\"") + "\" WHERE HardwareDataID = " + takeId;
                            DB.ExecuteNonQuery(updateTakeCommand);
                            Serialize(pressureData, prPath);
                        }
                    }

                    progress.ItemProcessed();
                }
            }

            // Drop the old tables
            DB.ExecuteNonQuery("DROP TABLE PressureData");
            // The drops run after every row has been processed and take part in the same
            // transaction.
            DB.ExecuteNonQuery("DROP TABLE PressureData_Samples");
            DB.ExecuteNonQuery("DROP TABLE ForcePlateData");
            DB.ExecuteNonQuery("DROP TABLE ForcePlateData_ChannelData");
        }

        /// <summary>
        /// Only an exact lowercase ".avi" is removed, since the comparison is ordinal. "clip.AVI"
        /// stays whole and gives "clip.AVI - pressure.dat".
        /// </summary>
        private static string TrimVideoExtension(string videoPath)
        {
            const string extension = ".avi";
            return videoPath.EndsWith(extension, StringComparison.Ordinal)
                ? videoPath.Substring(0, videoPath.Length - extension.Length)
                : videoPath;
        }

        private static object ByteArrayToObject(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var bf = new BinaryFormatter { Binder = new PressureMapBinder() };
                return bf.Deserialize(stream);
            }
        }

        /// <summary>
        /// Any type name other than int[,] throws SerializationException. That exception propagates
        /// out of the row loop and aborts the step.
        /// </summary>
        private sealed class PressureMapBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int[,]).FullName)
                    return typeof(int[,]);

                throw new SerializationException("Unexpected type in old pressure data: " + typeName);
            }
        }

        /// <summary>
        /// A missing target directory is created first. Both catch blocks log the path and rethrow,
        /// so a failed write fails the migration.
        /// </summary>
        private static void Serialize(object obj, string filepath)
        {
            try
            {
                var file = new FileInfo(filepath);
                var dir = new DirectoryInfo(file.DirectoryName);
                if (!dir.Exists)
                    dir.Create();

                using (var stream = file.OpenWrite())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(stream, obj);
                }
            }
            catch (DirectoryNotFoundException e)
            {
                Log.Model.Error("Directory not found for file: " + filepath + "\nException: " + e);
                throw;
            }
            catch (Exception e)
            {
                Log.Model.Error("Serializing of file: " + filepath + " failed\nException: " + e);
                throw;
            }
        }

    }
}
