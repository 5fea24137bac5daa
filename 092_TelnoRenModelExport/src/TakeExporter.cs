/*
 * Packages one take, with its session, student, sensor data and video clips, into a zip archive in
 * a chosen folder, named from the student's full name and the take id. ExportTakeV1 creates a
 * randomly named temporary folder and writes data.xml there through one shared static
 * XmlTextWriter. It copies clip files and thumbnails beside that file, zips the folder's contents
 * and deletes the folder. Each Write helper appends one section to whatever element is open on the
 * shared writer, so the order of calls in ExportTakeV1 fixes the XML layout. Subscribers to
 * ExportEvents are told when an export starts and when it finishes.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml;

using TelnoRen.Collect.Interfaces;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Common;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Models;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Persistence.ActiveRecord;

using Ionic.Zip;

#endregion

namespace TelnoRen.Model.Export {
  public static class TakeExporter{
    #region Fields

    /// <summary>
    /// Numbers formatted with this culture always use a period as the decimal separator; values
    /// converted through Convert.ToString or string concatenation follow the machine's current
    /// culture instead.
    /// </summary>
    private static readonly CultureInfo _cultureInfo = new CultureInfo("en-US");
    /// <summary>
    /// Shared by every Write helper, which all assume ExportTakeV1 has already opened it; after an
    /// export it still refers to the closed writer rather than null.
    /// </summary>
    private static XmlTextWriter xmlWriter;
        /// <summary>
        /// Set true for the duration of an export and false at its end; nothing in this class reads
        /// it.
        /// </summary>
        private static bool exporting;

    #endregion

    #region Events

    /// <summary>
    /// Backing delegate for ExportEvents, invoked only after a null check because it is null while
    /// nobody is subscribed.
    /// </summary>
    private static ExportEventDelegate ExportEventHandler;

    public delegate void ExportEventDelegate(ExportEventType eventType);

    public enum ExportEventType { Exporting, ExportFinished };

    /// <summary>
    /// Synchronized on a static accessor locks on the type, so concurrent subscribe and unsubscribe
    /// calls cannot lose a handler from the combined delegate.
    /// </summary>
    public static event ExportEventDelegate ExportEvents {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { TakeExporter.ExportEventHandler += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { TakeExporter.ExportEventHandler -= value; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Builds the archive path as folder, backslash, full name, " - ", id and ".take": folder
    /// C:\Out, name "Name" and id 7 give C:\Out\Name - 7.take.
    /// </summary>
    public static void ExportTakeV1(ITake take, string saveFolderPath){

      bool fileExists = true;

      if (File.Exists(saveFolderPath + @"\" + take.Session.Student.FullName + @" - " + take.id + ".take")){
        fileExists = false;
      }

      // The export body runs only when no file with that archive name exists yet; otherwise the
      // method returns without writing anything or raising any event.
      if (fileExists){

        Random rand = new Random();
        // Path.GetTempPath ends with a separator, so a draw of 4321 yields a folder such as
        // %TEMP%\SwingC4321\ with a trailing backslash that later concatenations rely on.
        string tempFolderPath = Path.GetTempPath() + "SwingC" + rand.Next(100, 10000) + @"\";
        //Flag whether we're exporting.
        exporting = true;
        // Fire Exporting Event
        if (ExportEventHandler != null)
          ExportEventHandler(ExportEventType.Exporting);

        // Delete the Directory
        if (Directory.Exists(tempFolderPath))
          Directory.Delete(tempFolderPath, true);

        // Delete if file with name already exists
        if (File.Exists(saveFolderPath))
          File.Delete(saveFolderPath);

        // Create the Directory
        Directory.CreateDirectory(tempFolderPath);
        try{
          // A null encoding makes the writer emit UTF-8 and leave the encoding attribute out of
          // the XML declaration.
          xmlWriter = new XmlTextWriter(tempFolderPath + "data.xml", null);
          xmlWriter.Formatting = Formatting.Indented;

          xmlWriter.WriteStartDocument();
          // The following comment is solely for the convenience of building a semi-coherent test for conversation between versions.  It may be removed at will
          xmlWriter.WriteComment("XML EXPORTER VERSION 1.0");
          
          xmlWriter.WriteStartElement("Take");

          // Date is stored as DateTime ticks (100-nanosecond units), so a reader can rebuild the
          // exact value with new DateTime(ticks).
          WriteXmlElement("Id", take.id.ToString(_cultureInfo));
          WriteXmlElement("Rating", take.Rating.ToString());
          WriteXmlElement("Date", take.Date.Ticks.ToString(_cultureInfo));

          WriteSessionData(take.Session);
          WriteStudentData(take.Session.Student);

          // Sensor sections go inside one Data element in a fixed order; sections whose source is
          // null are simply absent, except PhaseInfo and VideoClips, which are always present.
          xmlWriter.WriteStartElement("Data");
          WriteForcePlateData(take.Data.ForcePlate);
          WritePhaseIno(take.Analysis.PhaseInfo);
          WriteStanceData(take.Data.PressurePad);
          WriteLaunchMonitorData(take.Data.LaunchMonitor);
          WriteVideoClipData(take.Data.Video, tempFolderPath);
          xmlWriter.WriteEndElement();

          // Closes the root Take element opened before the Id field.
          xmlWriter.WriteEndElement();

          xmlWriter.WriteEndDocument();

          xmlWriter.Flush();

        }
        finally{
          // Close runs even when writing throws and its own exceptions are swallowed, but the
          // writing exception still propagates, so zipping, temp-folder cleanup, the finished
          // event and the flag reset are skipped.
          if (xmlWriter != null){
            try{
              xmlWriter.Close();
            }
            catch { }
          }
        }

        // File.Delete does not throw when the file is absent, so this is a no-op in the normal
        // path.
        File.Delete(saveFolderPath + @"\" + take.Session.Student.FullName + @" - " + take.id + ".take");

        // Save the file to location
        var zipFile = new ZipFile(saveFolderPath + @"\" + take.Session.Student.FullName + @" - " + take.id + ".take");
        // An empty archive directory name places data.xml, thumbnails and video files at the root
        // of the zip.
        zipFile.AddDirectory(tempFolderPath, "");
        zipFile.Save();

        // The temporary copies are removed only after Save has written the archive.
        if (Directory.Exists(tempFolderPath))
          Directory.Delete(tempFolderPath, true);

        // Fire finished event
        if (ExportEventHandler != null)
          ExportEventHandler(ExportEventType.ExportFinished);

        exporting = false;
      }
    }

    /// <summary>
    /// Always writes a PhaseInfo element, left empty when info is null; Start, End and Duration are
    /// millisecond values formatted in the current culture.
    /// </summary>
    private static void WritePhaseIno(IEnumerable<KeyValuePair<SwingPhases, TimeInterval>> info){
      xmlWriter.WriteStartElement("PhaseInfo");
      if (info != null)
        foreach (KeyValuePair<SwingPhases , TimeInterval> keyValuePair in info){
          xmlWriter.WriteStartElement("Phase");
          WriteXmlElement("Name", Convert.ToString(keyValuePair.Key));
          WriteXmlElement("Start", Convert.ToString(keyValuePair.Value.Start.TotalMilliseconds));
          WriteXmlElement("End", Convert.ToString(keyValuePair.Value.End.TotalMilliseconds));
          WriteXmlElement("Duration", Convert.ToString(keyValuePair.Value.Duration.TotalMilliseconds));
          xmlWriter.WriteEndElement();
        }
      xmlWriter.WriteEndElement();
    }

    private static void WriteStudentData(IStudent student){
      xmlWriter.WriteStartElement("StudentData");
      WriteXmlElement("Firstname", student.FirstName);
      WriteXmlElement("Lastname", student.LastName);
      WriteXmlElement("BirthYear", student.BirthYear);
      WriteXmlElement("Address", student.Address);
      WriteXmlElement("Email", student.Email);
      WriteXmlElement("Handicap", student.Handicap);
      WriteXmlElement("Info", student.Info);
      WriteXmlElement("Links", student.IsLinks.ToString());
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// A null pressure source writes no StanceData element at all.
    /// </summary>
    private static void WriteStanceData(IPressureData pressureData){
      if (pressureData == null)
        return;
      xmlWriter.WriteStartElement("StanceData");
      IListCollection<IPressureSample> list = pressureData.GetSamples();
      foreach (IPressureSample pressureSample in list){
        xmlWriter.WriteStartElement("StanceSample");
        WriteXmlElement("TimeStamp", Convert.ToString(pressureSample.TimeStamp.TotalMilliseconds));
        xmlWriter.WriteStartElement("CellSpacing");
        // Cell spacing comes from global settings, not from the sample, and is repeated unchanged
        // inside every sample.
        WriteXmlElement("X", SettingsModel.Instance.Hardware.PressurePad.CellSpacing.X.Meters.ToString());
        WriteXmlElement("Y", SettingsModel.Instance.Hardware.PressurePad.CellSpacing.Y.Meters.ToString());
        xmlWriter.WriteEndElement();
        // Dimension 0 gives rows and dimension 1 gives columns, so a 2 by 3 grid yields two Row
        // elements with three Data children each, in row-major order.
        for (int r = 0; r < pressureSample.Data.GetLength(0); r ++){
          xmlWriter.WriteStartElement("Row");
          for (int c = 0; c < pressureSample.Data.GetLength(1); c ++){
            WriteXmlElement("Data", Convert.ToString(pressureSample.Data[r, c]));
          }
          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Each clip contributes an XML entry plus its thumbnail and video file copied into the
    /// temporary folder, so they end up inside the archive.
    /// </summary>
    private static void WriteVideoClipData(IEnumerable<IVideoClip> clips, string tempFolderPath){
      xmlWriter.WriteStartElement("VideoClips");
      foreach (IVideoClip klip in clips){
        xmlWriter.WriteStartElement("Clip");
        WriteXmlElement("Name", klip.Name);
        // For a clip named Front this is ClipFrontthumb.png; the name is written even when the
        // clip has no thumbnail and no image is saved.
        WriteXmlElement("ThumbnailFilename", "Clip" + klip.Name + "thumb.png");
        WriteXmlElement("IsPrimaryClip", klip.IsPrimaryClip.ToString());
        if (klip.Thumbnail != null){
          klip.Thumbnail.Save(tempFolderPath + "Clip" + klip.Name + "thumb.png");
        }
        // Keeps the text after the last backslash, so C:\v\a.avi gives a.avi; a path without
        // backslashes is used whole.
        var split = klip.Filepath.Split('\\');
        var filename = split[split.Length - 1];
        WriteXmlElement("VideoFilename", filename);
        xmlWriter.WriteEndElement();
        // File.Copy without the overwrite flag throws when a second clip has the same file name,
        // ending the export at this point.
        System.IO.File.Copy(klip.Filepath, tempFolderPath + "\\" + filename);
      }
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// A null source writes nothing; otherwise all four child sections are written, each empty when
    /// its part of the stroke data is null.
    /// </summary>
    private static void WriteLaunchMonitorData(ILaunchMonitorData data)
    {
      if (data == null)
        return;
      var strokeData = data.StrokeData;
      xmlWriter.WriteStartElement("LaunchMonitordata");
      xmlWriter.WriteStartElement("LandingFlatImpact");
      if (strokeData.LandingFlatImpact != null) {
        WriteXmlElement("Carry", strokeData.LandingFlatImpact.Carry.ToString(_cultureInfo));
        WriteXmlElement("HorizontalAngle", strokeData.LandingFlatImpact.HorizontalAngle.ToString(_cultureInfo));
        WriteXmlElement("Side", strokeData.LandingFlatImpact.Side.ToString(_cultureInfo));
        WriteXmlElement("Speed", strokeData.LandingFlatImpact.Speed.ToString(_cultureInfo));
        WriteXmlElement("Time", strokeData.LandingFlatImpact.Time.ToString(_cultureInfo));
        WriteXmlElement("Valid", strokeData.LandingFlatImpact.Valid.ToString(_cultureInfo));
        WriteXmlElement("VerticalAngle", strokeData.LandingFlatImpact.VerticalAngle.ToString(_cultureInfo));
      }
      xmlWriter.WriteEndElement();
      xmlWriter.WriteStartElement("LandingLastMeasured");
      if (strokeData.LandingLastMeasured != null) {
        WriteXmlElement("Carry", strokeData.LandingLastMeasured.Carry.ToString(_cultureInfo));
        WriteXmlElement("HorizontalAngle", strokeData.LandingLastMeasured.HorizontalAngle.ToString(_cultureInfo));
        WriteXmlElement("Side", strokeData.LandingLastMeasured.Side.ToString(_cultureInfo));
        WriteXmlElement("Speed", strokeData.LandingLastMeasured.Speed.ToString(_cultureInfo));
        WriteXmlElement("Time", strokeData.LandingLastMeasured.Time.ToString(_cultureInfo));
        WriteXmlElement("Valid", strokeData.LandingLastMeasured.Valid.ToString(_cultureInfo));
        WriteXmlElement("VerticalAngle", strokeData.LandingLastMeasured.VerticalAngle.ToString(_cultureInfo));
      }
      xmlWriter.WriteEndElement();
      xmlWriter.WriteStartElement("LandingTotal");
      if (strokeData.LandingTotal != null) {
        WriteXmlElement("Carry", strokeData.LandingTotal.Carry.ToString(_cultureInfo));
        WriteXmlElement("HorizontalAngle", strokeData.LandingTotal.HorizontalAngle.ToString(_cultureInfo));
        WriteXmlElement("Side", strokeData.LandingTotal.Side.ToString(_cultureInfo));
        WriteXmlElement("Speed", strokeData.LandingTotal.Speed.ToString(_cultureInfo));
        WriteXmlElement("Time", strokeData.LandingTotal.Time.ToString(_cultureInfo));
        WriteXmlElement("Valid", strokeData.LandingTotal.Valid.ToString(_cultureInfo));
        WriteXmlElement("VerticalAngle", strokeData.LandingTotal.VerticalAngle.ToString(_cultureInfo));
      }
      xmlWriter.WriteEndElement();
      xmlWriter.WriteStartElement("LaunchData");
      if (strokeData.LaunchData != null) {
        // GetValueOrDefault turns a missing reading into 0, so an absent value and a measured 0
        // produce the same text.
        WriteXmlElement("AttackAngle", strokeData.LaunchData.AttackAngle.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("BallHorizontalAngle", strokeData.LaunchData.BallHorizontalAngle.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("BallSpeed", strokeData.LaunchData.BallSpeed.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("BallVerticalAngle", strokeData.LaunchData.BallVerticalAngle.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("ClubPath", strokeData.LaunchData.ClubPath.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("ClubSpeed", strokeData.LaunchData.ClubSpeed.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("DynamicLoft", strokeData.LaunchData.DynamicLoft.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("FaceAngle", strokeData.LaunchData.FaceAngle.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("SmashFactor", strokeData.LaunchData.SmashFactor.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("SpinAxisHorizontal", strokeData.LaunchData.SpinAxisHorizontal.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("SpinAxisVertical", strokeData.LaunchData.SpinAxisVertical.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("SpinRate", strokeData.LaunchData.SpinRate.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("SwingPlaneHorizontal", strokeData.LaunchData.SwingPlaneHorizontal.GetValueOrDefault().ToString(_cultureInfo));
        WriteXmlElement("SwingPlaneVertical", strokeData.LaunchData.SwingPlaneVertical.GetValueOrDefault().ToString(_cultureInfo));
      }
      xmlWriter.WriteEndElement();
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// A null source writes nothing; otherwise each channel id in Channels gets one Channel element
    /// holding every sample that GetData returns for it.
    /// </summary>
    private static void WriteForcePlateData(IForcePlateData data){
      if (data == null)
        return;
      xmlWriter.WriteStartElement("ForcePlateData");
      WriteXmlElement("PersonWeight", data.PersonWeight.ToString(_cultureInfo));
      xmlWriter.WriteStartElement("Channels");
      // Count is written before the channels so a reader can size its storage first.
      WriteXmlElement("Count", data.Channels.Count.ToString(_cultureInfo));
      IDataVector dataVector;
      foreach (int dataID in data.Channels){
        xmlWriter.WriteStartElement("Channel");

        WriteXmlElement("Id", dataID.ToString(_cultureInfo));
        dataVector = data.GetData(dataID);
        foreach (DataInfo dataInfo in dataVector){
          xmlWriter.WriteStartElement("DataInfo");

          // Concatenating with an empty string formats Time in the current culture and turns a
          // null Unit into an empty element.
          WriteXmlElement("Time", dataInfo.Time.TotalMilliseconds + "");
          WriteXmlElement("Unit", dataInfo.Unit + "");
          WriteXmlElement("Value", dataInfo.Value.ToString(_cultureInfo));

          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Session date is stored as ticks, like the take date.
    /// </summary>
    private static void WriteSessionData(ISession session){
      xmlWriter.WriteStartElement("Session");
      WriteXmlElement("Name", session.Name);
      WriteXmlElement("DateTicks", session.Date.Ticks.ToString(_cultureInfo));
      xmlWriter.WriteEndElement();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Writes one text-only element into the currently open element; WriteString escapes markup
    /// characters, a null value leaves the element empty, and nothing is written while the writer
    /// is null.
    /// </summary>
    public static void WriteXmlElement(string elementName, string elementData){
      if (xmlWriter != null){
        xmlWriter.WriteStartElement(elementName);
        xmlWriter.WriteString(elementData);
        xmlWriter.WriteEndElement();
      }
    }
    #endregion
  }
}
