/*
 * Upgrades the database schema from version 15 by moving video clip thumbnails out of the
 * VideoClip table into JPEG files next to the videos. Three ordered steps do the work. First, the
 * table is rebuilt to rename Filepath to VideoFilePath and add ThumbnailFilePath. Then each stored
 * thumbnail blob is written to disk and its path recorded. Last, the table is rebuilt again
 * without ThumbNailBytes. The blob column has to survive the first rebuild because the middle step
 * reads from it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    class MigrationStep15To16 : MigrationStepBase
    {
        public MigrationStep15To16(NativeDB db) : base(db, 15)
        {
        }

        protected override void MigrationScript()
        {
            // migrate thumbnail as bytes to file

            // add thumbnail jpg file path to videoclip table & rename existing filepath to videpfilepath

            // remove thumb nail Bytes

            DB.ExecuteNonQuery(@"
                CREATE TABLE TMP_VideoClip(VideoClipID integer not null, ThumbNailBytes BLOB, Name TEXT, Filepath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));
                INSERT INTO TMP_VideoClip SELECT VideoClipID, ThumbNailBytes, Name, Filepath, IsPrimaryClip, HardwareDataID FROM VideoClip;
                DROP TABLE VideoClip;
                CREATE TABLE VideoClip(VideoClipID integer not null, ThumbNailBytes BLOB, Name TEXT, VideoFilePath TEXT, ThumbnailFilePath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));
                INSERT INTO VideoClip(VideoClipID, ThumbNailBytes, Name, VideoFilePath, IsPrimaryClip, HardwareDataID) SELECT VideoClipID, ThumbNailBytes, Name, Filepath, IsPrimaryClip, HardwareDataID FROM TMP_VideoClip;
                DROP TABLE TMP_VideoClip;");

            // After the first rebuild every row keeps its ID, Filepath values sit under
            // VideoFilePath, and ThumbnailFilePath is NULL.
            var vcDT = DB.GetDataTable("SELECT VideoClipID, VideoFilePath, ThumbNailBytes FROM VideoClip");
            var thumbfilenames = new Dictionary<long, string>();
            if (vcDT.Rows != null && vcDT.Rows.Count > 0)
            {
                foreach (var row in vcDT.Rows)
                {
                    var rowTyped = (DataRow) row;
                    var id = (long) rowTyped["VideoClipID"];
                    var vidFilepath = rowTyped["VideoFilePath"];
                    var thumbBytes = rowTyped["ThumbNailBytes"];
                    // NULL path or blob values come back as DBNull and fail these type checks, so
                    // such rows keep a NULL ThumbnailFilePath.
                    if (vidFilepath is string && thumbBytes is byte[])
                    {
                        var fileInfo = new FileInfo((string) vidFilepath);
                        // The thumbnail takes the video's name with a jpg extension, for example
                        // clips\swing.avi becomes clips\swing.jpg.
                        var thumbFilepath = Path.ChangeExtension(fileInfo.FullName, "jpg");
                        // The path is recorded even when the video file is missing, though no file
                        // is written in that case.
                        thumbfilenames.Add(id, thumbFilepath);
                        if (File.Exists((string) vidFilepath))
                        {
                            // An existing jpg is kept rather than overwritten, and the blob bytes
                            // are written as they are, without re-encoding.
                            if (!File.Exists(thumbFilepath))
                            {
                                using (var fs = new FileStream(thumbFilepath, FileMode.Create))
                                {
                                    using (var bw = new BinaryWriter(fs))
                                    {
                                        bw.Write((byte[]) thumbBytes);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only clips collected in the dictionary are updated, each matched by its VideoClipID.
            DB.ExecuteUsingNewCommand((cmd) =>
                {
                    cmd.CommandText = "UPDATE VideoClip SET ThumbnailFilePath = @path WHERE VideoClipID = @id";
                    foreach (var keyVal in thumbfilenames)
                    {
                        cmd.Parameters.Add("@path", DbType.String).Value = keyVal.Value;
                        cmd.Parameters.Add("@id", DbType.String).Value = keyVal.Key;
                        cmd.ExecuteNonQuery();
                    }
                });

            // The second rebuild copies every column except ThumbNailBytes, which removes the
            // blobs from the database.
            DB.ExecuteNonQuery(@"
                CREATE TABLE TMP_VideoClip(VideoClipID integer not null,Name TEXT, VideoFilePath TEXT, ThumbnailFilePath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));
                INSERT INTO TMP_VideoClip SELECT VideoClipID, Name, VideoFilePath, ThumbnailFilePath, IsPrimaryClip, HardwareDataID FROM VideoClip;
                DROP TABLE VideoClip;
                CREATE TABLE VideoClip(VideoClipID integer not null, Name TEXT, VideoFilePath TEXT, ThumbnailFilePath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));
                INSERT INTO VideoClip(VideoClipID, Name, VideoFilePath, ThumbnailFilePath, IsPrimaryClip, HardwareDataID) SELECT VideoClipID, Name, VideoFilePath, ThumbnailFilePath, IsPrimaryClip, HardwareDataID FROM TMP_VideoClip;
                DROP TABLE TMP_VideoClip;
                ");
        }
    }
}
