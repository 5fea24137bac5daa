/*
 * Copies every video clip file of a take into a target folder under its own file name, overwriting
 * files that already exist.
 */
using System;
using TelnoRen.Model.Interfaces;
using System.IO;


namespace TelnoRen.Model.Persistence.DB.ExportImport
{
    public class VideoExporter
    {
        public static void ExportVideo(ITake take, string savePath)
        {
            string savepath;
            foreach (IVideoClip clip in take.Data.Video)
            {

                // The text after the last backslash becomes the file name. For example,
                // C:\clips\swing1.avi with savePath D:\out gives D:\out\swing1.avi.
                string[] pathSplit = clip.VideoFilePath.Split('\\');
                string filename = "\\" + pathSplit[pathSplit.Length - 1];
                savepath = savePath + filename;
                System.IO.File.Copy(clip.VideoFilePath, savepath, true);
            }
        }


    }

}
