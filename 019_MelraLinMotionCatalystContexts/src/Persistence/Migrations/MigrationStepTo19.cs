/*
 * Converts pressure-pad and force-plate samples stored in database tables into BinaryFormatter
 * files next to each hardware record's primary video. It records the file paths on HardwareData
 * and then drops the four source tables. For each HardwareData row, pressure blobs are
 * deserialized into PressureSample objects, and force-plate channel text is parsed, merged by a
 * frame muxer and wrapped in a ForceData. A file is written only when the hardware has a primary
 * clip, since the file path is derived from that clip's path. Parse and write failures are logged
 * and rethrown, which stops the step before the tables are dropped.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Sampling.Muxing;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Runtime.Serialization.Formatters.Binary;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Logging;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    /// Migrate PressureData_Samples and ForcePlataData_ChannelData tables to binary files on file system
    /// Remove obsolete tables PressureData, PressureData_Samples, ForcePlataData checktables
    /// Migration #19 - MotionCatalyst 0.5.7
    /// </summary>
    internal sealed class MigrationStepTo19 : MigrationStepBase
    {
        /// <summary>
        /// DataVector lines are split on CRLF only; empty entries are removed, so a trailing CRLF
        /// adds no sample.
        /// </summary>
        internal static readonly string[] NewlineSeparator = new string[] { "\r\n" };

        public MigrationStepTo19(NativeDB db) : base(db, 18) { }

        /// <summary>
        /// Marking the method obsolete stops the compiler from warning about the obsolete
        /// BinaryFormatter calls inside it.
        /// </summary>
        [Obsolete("Obsolete")]
        protected override void MigrationScript()
        {
            //Get culture for parsing floats
            var culture = new CultureInfo("en-US");

            //Query for master list of take ids
            using var table_Hardware = DB.GetDataTable("SELECT HardwareDataID FROM HardwareData");
            // Take rows are only counted for the progress log; the loop itself walks HardwareData.
            using var table_Takes = DB.GetDataTable("SELECT TakeID from Take");


            int totalTakes = table_Takes.Rows.Count;
            int processed = 0;
            using (var progress = new SubstepProgressMonitor(this, table_Hardware.Rows.Count)) {
                foreach(System.Data.DataRow row in table_Hardware.Rows) {
                    bool hasForcePlate = false;
                    bool hasPressurePad = false;
                    var hardwareID = row["HardwareDataID"];
                    // The id is converted to a long so it can be concatenated into the queries
                    // below as a plain number and bound as an Integer parameter.
                    var hardwareKey = Convert.ToInt64(hardwareID, CultureInfo.InvariantCulture);

                    //Convert db data to sample data block that can be serialized to file
                    var pressureSamples = new List<PressureSample>();
                    UnitsNet.Angle aimAngle = 0.Degrees();

                    Log.Model.Debug("Parsing take #" + hardwareID + " (" + (++processed) + "/" + totalTakes + ")");
                    // Pressure samples are matched by PressureDataID equal to the hardware id
                    // itself.
                    using var table_Pressure = DB.GetDataTable("SELECT * FROM PressureData_Samples Where PressureDataID = " + hardwareKey);
                    if(table_Pressure.Rows != null && table_Pressure.Rows.Count > 0) {
                        hasPressurePad = true;

                        foreach(System.Data.DataRow pressureRow in table_Pressure.Rows) {
                            //The binary blob in the database
                            using var ms = new MemoryStream((byte[])pressureRow["Data"]);
                            //Old serialization mechanism, no longer used but works for these legacy files
                            var bin = new BinaryFormatter();
                            //Deserialized int[,]
                            var data = (int[,])bin.Deserialize(ms);

                            // The cell spacing columns come back as decimal and are converted to
                            // double for Length2d.
                            var x = decimal.ToDouble((decimal)pressureRow["CellSpacingMetersX"]);
                            var y = decimal.ToDouble((decimal)pressureRow["CellSpacingMetersY"]);

                            // convert decimal to actual values + convert timespan decimal to TS object
                            var cellsize = Length2d.FromMeters(x, y);
                            // TimeStamp holds ticks, so a stored 10000000 becomes one second.
                            var timestamp = TimeSpan.FromTicks((long)pressureRow["TimeStamp"]);
                            var pressureSample = new PressureSample(data, cellsize, null, 1.0, timestamp);
                            pressureSamples.Add(pressureSample);
                        }
                    }
                    // Disposed here to release the rows early; the using declaration disposes it
                    // again at the end of the iteration.
                    table_Pressure.Dispose();

                    using var table_ForcePlate = DB.GetDataTable("SELECT * FROM ForcePlateData Where ForcePlateDataID = " + hardwareKey);
                    if(table_ForcePlate.Rows != null && table_ForcePlate.Rows.Count > 0) {
                        hasForcePlate = true;
                    }

                    // Set from each ForcePlateData row's ForcePlateType below
                    var forcePlateDeviceType = ForcePlateDeviceType.None;

                    var forceSamples = new List<RawForceSample>();
                    if(hasForcePlate == true) {
                        foreach(var rowForcePlate in table_ForcePlate.Rows) {
                            // The device type is overwritten for each ForcePlateData row, so the
                            // last row's type is the one passed to ForceData.
                            forcePlateDeviceType = (ForcePlateDeviceType)(long)((System.Data.DataRow)rowForcePlate)["ForcePlateType"];
                            // Channel rows are keyed by ChannelDataID equal to the hardware id,
                            // not by anything taken from the current ForcePlateData row.
                            using var table_ForceChannels = DB.GetDataTable("SELECT * FROM ForcePlateData_ChannelData Where ChannelDataID = " + hardwareKey);

                            var muxer = new MultiChannelFrameMuxer<TimeSample<float>>();
                            foreach(System.Data.DataRow channelRow in table_ForceChannels.Rows) {
                                var channel = (int)(long)channelRow["Channel"];

                                var o_dataVector = channelRow["DataVector"];
                                if(o_dataVector != null && !(o_dataVector is DBNull)) {
                                    var dataVector = (string)o_dataVector;
                                    var lines = dataVector.Split(NewlineSeparator, StringSplitOptions.RemoveEmptyEntries);
                                    try {
                                        foreach(var l in lines) {
                                            // Each line must hold a time and a weight separated by
                                            // one tab; for example, '120\t50.4 kg' gives time
                                            // '120' and sample '50.4 kg'.
                                            var parts = l.Split('\t');
                                            if(parts.Length != 2) {
                                                throw new MigrationStepException("Bad format of old DB. Expected a single tab character for each force plate channel sample.");
                                            }
                                            string time = parts[0];
                                            string sample = parts[1];

                                            // The case-insensitive search finds 'kg' or 'KG'; the
                                            // text before it, trimmed, is the number, so '50.4 kg'
                                            // yields 50.4f.
                                            var index = sample.LastIndexOf("kg", StringComparison.OrdinalIgnoreCase);
                                            if(index == -1) {
                                                throw new MigrationStepException("Bad format of old DB. Could not find 'kg' in sample string such as in '50.4 kg'.");
                                            }

                                            // Parsing uses the en-US culture so that a period is
                                            // the decimal separator whatever the machine's locale.
                                            float value = (float)Convert.ToDouble(sample.Substring(0, index).Trim(), culture);
                                            // The time is whole milliseconds in Int32.
                                            int ms = Convert.ToInt32(time, culture);
                                            // Each value is queued on its channel with its
                                            // millisecond time; for example, 120 becomes a
                                            // TimeSpan of 0.12 seconds.
                                            muxer.EnqueueChannelSamples(channel, new[] { new TimeSample<float>(TimeSpan.FromMilliseconds(ms), value) });
                                        }
                                    } catch(Exception ex) {
                                        Log.Model.Error(ex, "Invalid value when converting old force plate data");
                                        // Rethrowing after logging aborts the whole step, so the
                                        // DROP TABLE statements at the end are never reached.
                                        throw;
                                    }
                                }
                            }
                            table_ForceChannels.Dispose();

                            //Emit and convert
                            var forceFrame = muxer.Mux(MissingFrameMuxStrategy.DuplicatePrevious);
                            var converted = forceFrame.Select(s => new RawForceSample(s.ChannelIndices.ToArray(), s.ChannelSamples.Select(v => v.Data).ToArray(), s.Time));
                            forceSamples.AddRange(converted);
                        }
                        // Samples from every ForcePlateData row are accumulated into one list and
                        // written as a single ForceData of version V0.
                        var forceData = new ForceData(MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion.V0, forcePlateDeviceType, aimAngle, forceSamples);

                        //Save our processed force data
                        using var table_VideoClips = DB.GetDataTable("SELECT VideoFilePath FROM VideoClip WHERE HardwareDataID =" + hardwareKey + " AND IsPrimaryClip=1");
                        // Only the first primary clip row is used; without one, no force-plate
                        // file is written and ForcePlateDataFilePath stays unset.
                        if(table_VideoClips.Rows.Count > 0) {
                            var videoFilePath = (string)table_VideoClips.Rows[0]["VideoFilePath"];
                            // Example: 'D:\Video\take.avi' becomes 'D:\Video\take -
                            // forceplate.dat'.
                            var forcePlateFilePath = TrimAviExtension(videoFilePath) + " - forceplate.dat";

                            //Update force plate file location in database
                            DB.ExecuteUsingNewCommand("UPDATE HardwareData SET ForcePlateDataFilePath = @path WHERE HardwareDataID = @id", cmd => {
                                cmd.Parameters.Add("@path", SqliteType.Text).Value = forcePlateFilePath;
                                cmd.Parameters.Add("@id", SqliteType.Integer).Value = hardwareKey;
                                cmd.ExecuteNonQuery();
                            });

                            //Save translated data outside of DB for extensibility
                            Serialize(forceData, forcePlateFilePath);
                        }
                        table_VideoClips.Dispose();
                    }
                    table_ForcePlate.Dispose();

                    //Save our processed pressure data
                    if(hasPressurePad == true) {
                        // Pressure data follows the same primary-clip rule and naming, with the
                        // suffix ' - pressure.dat'.
                        using var table_VideoClips = DB.GetDataTable("SELECT VideoFilePath FROM VideoClip WHERE HardwareDataID =" + hardwareKey + " AND IsPrimaryClip=1");
                        if(table_VideoClips.Rows.Count > 0) {
                            var videoFilePath = (string)table_VideoClips.Rows[0]["VideoFilePath"];
                            var pressureFilePath = TrimAviExtension(videoFilePath) + " - pressure.dat";
                            //Update pressure file location in database
                            DB.ExecuteUsingNewCommand("UPDATE HardwareData SET PressureDataFilePath = @path WHERE HardwareDataID = @id", cmd => {
                                cmd.Parameters.Add("@path", SqliteType.Text).Value = pressureFilePath;
                                cmd.Parameters.Add("@id", SqliteType.Integer).Value = hardwareKey;
                                cmd.ExecuteNonQuery();
                            });

                            //Save translated data outside of DB for extensibility
                            Serialize(new PressureData(pressureSamples), pressureFilePath);
                        }
                        table_VideoClips.Dispose();
                    }

                    progress.ItemProcessed();
                }
            }

            //Remove obsolete table data after processing
            DB.ExecuteNonQuery("DROP TABLE PressureData");
            DB.ExecuteNonQuery("DROP TABLE PressureData_Samples");
            DB.ExecuteNonQuery("DROP TABLE ForcePlateData");
            DB.ExecuteNonQuery("DROP TABLE ForcePlateData_ChannelData");
        }

        private static string TrimAviExtension(string path)
        {
            // The check is ordinal and case-sensitive: 'a.avi' becomes 'a', but 'a.AVI' or 'a.mp4'
            // is returned unchanged, so the suffix is appended after the extension.
            return path.EndsWith(".avi", StringComparison.Ordinal) ? path.Substring(0, path.Length - 4) : path;
        }

        [Obsolete("Obsolete")]
        private static void Serialize(Object obj, string filepath)
        {
            // Creates any missing parent directory, then creates or overwrites the file and writes
            // the object graph with BinaryFormatter; any failure is logged with the path and
            // rethrown to the caller.
            try {
                var file = new FileInfo(filepath);
                file.Directory?.Create();

                using var stream = file.Create();
                var bf = new BinaryFormatter();
                bf.Serialize(stream, obj);
            } catch(DirectoryNotFoundException ex) {
                Log.Model.Error(ex, "Directory not found for file: " + filepath);
                throw;
            } catch(Exception ex) {
                Log.Model.Error(ex, "Serializing of file: " + filepath + " failed");
                throw;
            }
        }
    }
}
