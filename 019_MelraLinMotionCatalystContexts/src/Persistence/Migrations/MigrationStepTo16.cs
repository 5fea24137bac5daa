/*
 * Moves video clip thumbnails out of the database into JPEG files beside each video. VideoClip is
 * first rebuilt with Filepath renamed to VideoFilePath and a new ThumbnailFilePath column. Each
 * row's thumbnail bytes are then written to disk and the file path recorded. Finally the table is
 * rebuilt again without ThumbNailBytes. The stages must keep this order, since the last rebuild
 * discards the bytes that the middle stage reads.
 */
using Microsoft.Data.Sqlite;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    /// <summary>
    ///     Split ThumbnailImage out of DB as full-res jpg to file system using the video file path
    ///     Migration #16 - MotionCatalyst 0.5.0
    /// </summary>
    internal sealed class MigrationStepTo16 : MigrationStepBase
    {
        public MigrationStepTo16(NativeDB db) : base(db, 15) { }

        protected override void MigrationScript()
        {
            // The copy through TMP_VideoClip carries Filepath into VideoFilePath;
            // ThumbnailFilePath is left out of the column list, so it starts NULL for every row.
            DB.ExecuteNonQuery(@"
                CREATE TABLE TMP_VideoClip(VideoClipID integer not null, ThumbNailBytes BLOB, Name TEXT, Filepath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));
                INSERT INTO TMP_VideoClip SELECT VideoClipID, ThumbNailBytes, Name, Filepath, IsPrimaryClip, HardwareDataID FROM VideoClip;
                DROP TABLE VideoClip;
                CREATE TABLE VideoClip(VideoClipID integer not null, ThumbNailBytes BLOB, Name TEXT, VideoFilePath TEXT, ThumbnailFilePath TEXT, IsPrimaryClip INTEGER, HardwareDataID INTEGER, primary key (VideoClipID));
                INSERT INTO VideoClip(VideoClipID, ThumbNailBytes, Name, VideoFilePath, IsPrimaryClip, HardwareDataID) SELECT VideoClipID, ThumbNailBytes, Name, Filepath, IsPrimaryClip, HardwareDataID FROM TMP_VideoClip;
                DROP TABLE TMP_VideoClip;");

            using var table = DB.GetDataTable("SELECT VideoClipID, VideoFilePath, ThumbNailBytes FROM VideoClip");

            var thumbfilenames = new Dictionary<long, string>();
            if(table.Rows.Count > 0) {
                foreach(System.Data.DataRow row in table.Rows) {
                    //VideoClipID
                    long id = (long)row["VideoClipID"];
                    object o_videoFilePath = row["VideoFilePath"];
                    object o_image = row["ThumbNailBytes"];

                    //Null safe conversions
                    if(o_videoFilePath is string videoFilePath == false) {
                        continue;
                    }
                    if(o_image is byte[] image == false) {
                        continue;
                    }

                    // Example: a video at C:\Clips\swing.avi maps to C:\Clips\swing.jpg; FullName
                    // first resolves a relative path against the current directory.
                    var newFilePath = Path.ChangeExtension(new FileInfo(videoFilePath).FullName, "jpg");
                    // The path is recorded even when no file is written below, so the column
                    // points at the expected jpg whether or not the video exists.
                    thumbfilenames.Add(id, newFilePath);

                    //We have a video file to associate with our new JPG
                    if(File.Exists(videoFilePath) == true && File.Exists(newFilePath) == false) {
                        //Save thumbnail. Use the video file path to generate a thumbnail file path with the same name.
                        using FileStream fs = new FileStream(newFilePath, FileMode.Create);
                        using BinaryWriter bw = new BinaryWriter(fs);
                        bw.Write(image);
                    }
                }
            }

            // Runs one UPDATE per dictionary entry, binding each clip's recorded path and id.
            DB.ExecuteUsingNewCommand("UPDATE VideoClip SET ThumbnailFilePath = @path WHERE VideoClipID = @id", cmd => {
                foreach(var kvp in thumbfilenames) {
                    cmd.Parameters.Add("@path", SqliteType.Text).Value = kvp.Value;
                    cmd.Parameters.Add("@id", SqliteType.Text).Value = kvp.Key;
                    cmd.ExecuteNonQuery();
                }
            });

            // The second rebuild copies every column except ThumbNailBytes, which removes the
            // image data from the database.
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
