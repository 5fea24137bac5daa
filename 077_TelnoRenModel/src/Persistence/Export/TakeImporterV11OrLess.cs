/*
 * Reads a take exported as an extracted folder that holds data.xml and optional data files, and
 * builds a v12 Take DTO from it. Import loads the XML and rejects export versions above the
 * supported maximum. It then fills the DTO in a fixed order: session, hardware data with the
 * sensor plate version, student data, scalar take values, then force plate, pressure, launch
 * monitor, bookmarks and video clips. Sensor data either stays in files named by the XML, with
 * .dat files converted to .pbuf in place, or is parsed from the XML and written into the same
 * folder through the injected files service. Most steps catch and log their own errors, so one bad
 * section stays empty, while an error outside them makes Import return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TelnoRen.Utilities.Sampling.Muxing;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.PressurePad;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using TelnoRen.Model.Hardware;
using MelraLin.Take.Export.Dto.v12;
using MelraLin.Utils.Extensions;
using UnitsNet;
using UnitsNet.Units;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using Bookmark = MelraLin.Take.Export.Dto.v12.Bookmark;
using DBTimeInterval = MelraLin.MotionCatalyst.Contexts.Persistence.DBTimeInterval;
using MelraLin.DomainModel.Video;
using UnitsNet.NumberExtensions.NumberToAngle;
using Session = MelraLin.Take.Export.Dto.v12.Session;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace TelnoRen.Model.Persistence.Export
{
    /// <summary>
    /// Stateless apart from the injected files service, so one instance can import several take
    /// folders one after another, each call working only on the folder it is given.
    /// </summary>
    public sealed class TakeImporterV11OrLess
    {
        /// <summary>
        /// Highest ExporterVersion accepted. It is also the value assumed when the XML gives none
        /// or an unparseable one, so such takes follow the newest branches: bookmarks from
        /// Bookmarks nodes and trajectories from files.
        /// </summary>
        private const int LatestSupportedExportVersion = 16;
        /// <summary>
        /// Takes with ExporterVersion at or below this value store swing phases in PhaseInfo
        /// instead of Bookmarks, and ImportBookmarks converts those phases.
        /// </summary>
        private const int LegacyPhaseInfoExportVersion = 10;
        /// <summary>
        /// Below this export version, ball and club trajectories are embedded as Point nodes in the
        /// XML. From this version on, the XML holds the names of trajectory files in the take
        /// folder.
        /// </summary>
        private const int TrajectoryFilesExportVersion = 9;

        /// <summary>
        /// Used to read trajectory files, and to write force, pressure and trajectory data parsed
        /// from the XML into the take folder.
        /// </summary>
        private readonly ITakeDataFilesService _filesService;

        /// <summary>
        /// Throws ArgumentNullException for a null files service, so the instance methods can use
        /// _filesService without further checks.
        /// </summary>
        public TakeImporterV11OrLess(ITakeDataFilesService filesService)
        {
            _filesService = filesService ?? throw new ArgumentNullException(nameof(filesService));
        }
        
        /// <summary>
        /// Fixed en-US culture for numeric parsing, so '.' is always read as the decimal separator
        /// whatever the machine culture is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo CultureInfo =
            new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// Lower-case unit spellings that ParseForcePlateData rewrites to "kgf" before passing the
        /// unit to the UnitsNet parser. The input is lower-cased before the lookup, so "KG" and
        /// "Kilogram" match as well.
        /// </summary>
        private static readonly string[] KilogramUnitText = { "kg", "kilogram" };

        /// <summary>
        /// Returns null instead of throwing for any failure that escapes the per-section handlers,
        /// including a too-new export version, so callers must check for null. The folder is also
        /// written to: .dat files are replaced by .pbuf files, and sensor data embedded in the XML
        /// is saved as new files next to data.xml.
        /// </summary>
        public Take Import(DirectoryInfo dirWithTakeFilesExtracted)
        {
            MotionCatalyst.Logging.Log.Model.Info("Starting import of " + dirWithTakeFilesExtracted);
            var inputPath = dirWithTakeFilesExtracted.FullName;

            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(Path.Combine(inputPath, "data.xml"));
                // Selects the root element by name, so a document whose root element is not Take
                // fails the check below.
                var takeNode = xmlDoc.SelectSingleNode("Take");

                if (takeNode == null)
                {
                    throw new XmlException("Missing XML node: Take");
                }

                // Get export version
                var takeExportVersion = ValueAsIntWithFallback(takeNode.SelectSingleNode("ExporterVersion"), LatestSupportedExportVersion);
                
                // Warn and fail if imported Take version is newer than current impl supports.
                if (takeExportVersion > LatestSupportedExportVersion)
                {
                    MotionCatalyst.Logging.Log.Model.Warn($"User tried to open a take of export version {takeExportVersion}, " +
                                                      $"but the current implementation only supports up to version {LatestSupportedExportVersion}. The take will not be imported."
                                                      );

                    // This exception is caught by the catch at the end of the method, so the
                    // caller sees only a null result and the log entries.
                    throw new TakeImportException("A newer version of TelnoRen is required to open this take", inputPath);
                }
                
                var dataNode = takeNode.SelectSingleNode("Data");
                if (dataNode == null)
                {
                    throw new XmlException("Missing XML node: Take.Data");
                }

                // Session, hardware data and student data are built before the Take. A malformed
                // Session DateTicks value throws here and aborts the whole import, because
                // GetSessionOrCreateDefault has no handler of its own.
                var session = GetSessionOrCreateDefault(takeNode);
                // hwData must exist before ImportPressureData runs, because that method reads
                // hwData.MotionPlateVersion to choose the pressure pad layout.
                var hwData = CreateImportHardwareData(dataNode);
                var studentData = ParseStudentData(takeNode);
                
                // Handedness comes from the Links flag: true maps to Left and anything else to
                // Right.
                var student = new MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student()
                {
                    FirstName = studentData.Firstname,
                    LastName = studentData.Lastname,
                    BirthYear = studentData.BirthYear,
                    Handicap = studentData.Handicap,
                    Phone = studentData.Phone,
                    Email = studentData.Email,
                    Handedness = studentData.Links ? MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Left : MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Right,
                    Address = studentData.Address,
                    Address3 = studentData.Info
                };

                // The take time falls back to the current UTC time when Date is missing or
                // unreadable. The same value is used below to name the data files that get
                // written.
                var takeDateTimeValue = ImportDateValue(takeNode);

                var take = new Take()
                {
                    Data = hwData,
                    Session = session,
                    DateTicks = takeDateTimeValue.Ticks,
                    StudentData = studentData
                };

                // Joined name passed to the force plate and pressure importers to name the files
                // they write. With placeholder student data it becomes "Default Default".
                var studentFullName = studentData.Firstname + " " + studentData.Lastname;

                // Each of these setters handles its own errors, so a bad value leaves only that
                // one property unset.
                ImportRatingValue(takeNode, take);
                ImportCommentValue(takeNode, take);
                ImportClubValue(takeNode, take);
                ImportSportValue(takeNode, take);
                ImportOnlineIDValue(takeNode, take);

                // The force and pressure importers set hwData.ForcePlateData and hwData.StanceData
                // to empty objects before reading. These properties are therefore set even when
                // their sections are missing.
                ImportForcePlateData(dataNode, hwData, studentFullName, takeDateTimeValue, dirWithTakeFilesExtracted);
                ImportPressureData(dataNode, hwData, studentFullName, takeDateTimeValue, dirWithTakeFilesExtracted);

                // Launch monitor import names its trajectory files with the Student entity's
                // FullName, not with studentFullName.
                ImportLaunchMonitorData(dataNode, hwData, takeExportVersion, _filesService,
                    dirWithTakeFilesExtracted, student.FullName, takeDateTimeValue);
                // The bookmark source depends on the export version: version 10 or lower converts
                // PhaseInfo, and later versions read Bookmarks nodes.
                ImportBookmarks(dataNode, take, takeExportVersion);
                ImportVideoClips(dataNode, hwData);

                return take;
            }
            catch (Exception ex)
            {
                // Any exception not absorbed by a section handler ends here and gives a null
                // result. This includes a missing Take or Data node, a too-new version and a bad
                // session date.
                MotionCatalyst.Logging.Log.Model.Error(ex, $"Error importing take from [{inputPath}]");
                return null;
            }
        }

        /// <summary>
        /// Turns old swing phases into three-point golf bookmarks. A Backswing interval gives
        /// StartOfTakeAway at its start and TopOfSwing at its end, and a Downswing interval gives
        /// Impact at its end. Keys that do not parse are logged and skipped, other defined phases
        /// add nothing, and the result replaces take.Data.Bookmarks. A null dictionary makes the
        /// loop throw, and the calling method catches that.
        /// </summary>
        private static void AddBookmarksToTakeFromSwingPhases(MelraLin.Take.Export.Dto.v12.Take take, Dictionary<string, DBTimeInterval> phases)
        {
            var bookmarks = new List<Bookmark>();
            foreach (var phase in phases)
            {
                // Enum.TryParse also accepts numeric strings, so a key such as "42" can parse to a
                // value that has no named member. The default branch below throws for such values.
                if (!Enum.TryParse<GolfSwingPhasesEnum>(phase.Key, out var swingPhase))
                {
                    MotionCatalyst.Logging.Log.Model.Warn($"Failed to parse SwingPhase from string [{phase.Key}].");
                    continue;
                }

                var interval = phase.Value;
                switch (swingPhase)
                {
                    case GolfSwingPhasesEnum.Backswing:
                        var startOfTakeAway = BookmarkPresets.Golf.GolfSwing3PointsPreset.StartOfTakeAway;
                        bookmarks.Add(new Bookmark() { IsDefault = false, Name = startOfTakeAway.Name, TimeTicks = interval.Start.Ticks, TypeID = startOfTakeAway.TypeID });
                        var topOfSwing = BookmarkPresets.Golf.GolfSwing3PointsPreset.TopOfSwing;
                        bookmarks.Add(new Bookmark() { Name = topOfSwing.Name, IsDefault = false, TimeTicks = interval.End.Ticks, TypeID = topOfSwing.TypeID });
                        break;
                    case GolfSwingPhasesEnum.Downswing:
                        var impact = BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact;
                        bookmarks.Add(new Bookmark() { Name = impact.Name, IsDefault = false, TimeTicks = interval.End.Ticks, TypeID = impact.TypeID });
                        break;
                    default:
                        // Reached by defined phases other than Backswing and Downswing, which are
                        // ignored, and by numeric keys outside the enum, which throw. The
                        // exception leaves the loop and the caller's catch logs it, so no
                        // bookmarks are set for that take.
                        if (!Enum.IsDefined(swingPhase))
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        break;
                }
            }

            // Replaces any existing Bookmarks. Input with no usable phases still produces an empty
            // list here.
            take.Data.Bookmarks = new Bookmarks()
            {
                Bookmark = bookmarks
            };
        }
        
        /// <summary>
        /// Creates the v12 Data object holding only the sensor plate version. Later import steps
        /// fill in its force, stance, launch monitor and video members.
        /// </summary>
        private static Data CreateImportHardwareData(XmlNode dataNode)
        {
            var sensorPlateVersion = GetSensorPlateVersion(dataNode);
            var hwData = new Data
            {
                MotionPlateVersion = sensorPlateVersion,
            };
            return hwData;
        }

        /// <summary>
        /// Takes the grid size for every pressure frame from the first StanceSample: rows is its
        /// number of Row nodes and cols is the number of Data nodes in its first row. For example,
        /// 3 rows with 4 Data nodes in the first row give rows 3 and cols 4. Both stay -1 when a
        /// node list is null, and a first sample with no rows throws ArgumentException.
        /// </summary>
        private static void GetRowAndColumnCount(XmlNodeList stanceSamples, out int rows, out int cols)
        {
            rows = -1;
            cols = -1;
            // Index 0 is valid only because ParsePressurePadData returns before this call when
            // stanceSamples is empty.
            var rowNodes = stanceSamples[0].SelectNodes("Row");
            if (rowNodes != null)
            {
                rows = rowNodes.Count;
                // The XmlNodeList indexer returns null for an index past its items, so a first
                // sample with no Row nodes reaches the throw below. That exception propagates to
                // ImportPressureData's catch.
                var firstRowNode = rowNodes[0];
                if (firstRowNode == null)
                {
                    throw new ArgumentException("The first cell/row is null, invalid input data");
                }

                var dataNodes = firstRowNode.SelectNodes("Data");
                if (dataNodes != null)
                {
                    cols = dataNodes.Count;
                    
                }
            }
        }

        /// <summary>
        /// Reads MotionPlateVersion and uses SensorPlateVersions.FallbackVersionNumber when the
        /// node is missing, is not an integer, or lies outside the range from OldestVersionNumber
        /// to NewestVersionNumber. The import therefore always continues with some version number.
        /// </summary>
        private static int GetSensorPlateVersion(XmlNode dataNode)
        {
            try
            {
                var sensorPlateVersionNode = dataNode.SelectSingleNode("MotionPlateVersion");
                if (sensorPlateVersionNode == null)
                {
                    MotionCatalyst.Logging.Log.Model.Warn("No MotionPlateVersion in data node, using fallback version");
                    return SensorPlateVersions.FallbackVersionNumber;
                }

                // Convert.ToInt32 throws on non-numeric text such as "v3", and the catch below
                // turns that into the fallback version as well.
                var version = Convert.ToInt32(sensorPlateVersionNode.InnerText);
                if (version < SensorPlateVersions.OldestVersionNumber || version > SensorPlateVersions.NewestVersionNumber)
                {
                    MotionCatalyst.Logging.Log.Model.Error($"v12.Take had sensor plate version {version}, " +
                                                       $"but this is not supported in this {TelnoRen.Installation.Info.ProductInformation.ProductName} version. " +
                                                       "Using fall back version.");
                    return SensorPlateVersions.FallbackVersionNumber;
                }

                return version;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, $"Failed to import sensor plate version. Using fall back version");
                return SensorPlateVersions.FallbackVersionNumber;
            }
        }

        /// <summary>
        /// Builds the session from Session/Name and Session/DateTicks. It starts from a default
        /// named "Imported" dated now in UTC, so each missing child keeps its default. DateTicks is
        /// read as raw UTC ticks, and an invalid value throws out of this method, which has no
        /// catch.
        /// </summary>
        private static Session GetSessionOrCreateDefault(XmlNode takeNode)
        {
            var sessionNode = takeNode.SelectSingleNode("Session");
            var sessionData = new Session
            {
                Name = "Imported", 
                DateTicks = DateTime.UtcNow.Ticks
            };
            if (sessionNode == null)
            {
                MotionCatalyst.Logging.Log.Model.Warn("No Session in take node, using empty studentSession");
                return sessionData;
            }

            var nameNode = sessionNode.SelectSingleNode("Name");
            var sessionDateNode = sessionNode.SelectSingleNode("DateTicks");
            if (nameNode != null)
            {
                sessionData.Name = nameNode.InnerText;
            }

            if (sessionDateNode != null)
            {
                sessionData.DateTicks = ConvertDateTimeFromString(sessionDateNode.InnerText).Ticks;
            }

            return sessionData;
        }

        /// <summary>
        /// Takes of version 10 or lower get bookmarks from PhaseInfo. Newer takes read each
        /// Bookmarks/Bookmark node, skip and log any node that fails to parse, and then replace
        /// take.Data.Bookmarks with what was read, which may be an empty list.
        /// </summary>
        private static void ImportBookmarks(XmlNode dataNode, MelraLin.Take.Export.Dto.v12.Take take, int takeExportVersion)
        {
            if (takeExportVersion <= LegacyPhaseInfoExportVersion)
            {
                // For legacy takes, bookmark equivalent was used for imported phase info
                ImportPhaseInfoAsBookmarks_LegacyV10(dataNode, take);
                return;
            }

            var bookmarkNodes = dataNode.SelectNodes("Bookmarks/Bookmark");
            if (bookmarkNodes == null)
            {
                MotionCatalyst.Logging.Log.Model.Debug("No bookmarks found.");
                return;
            }

            var bookmarks = new List<MelraLin.Take.Export.Dto.v12.Bookmark>();
            foreach (XmlElement bookmarkNode in bookmarkNodes)
            {
                try
                {
                    // TypeID, TimeTicks and IsDefault are required. A missing TypeID reaches
                    // Guid.Parse as null and throws, a missing TimeTicks or IsDefault node throws
                    // on InnerText, and bool.Parse accepts only true or false in any letter case.
                    // Only Name has a default, "Unknown".
                    var type = Guid.Parse(bookmarkNode.SelectSingleNode("TypeID")?.InnerText);
                    var name = bookmarkNode.SelectSingleNode("Name")?.InnerText ?? "Unknown";
                    var time = long.Parse(bookmarkNode.SelectSingleNode("TimeTicks").InnerText);
                    var isDefault = bool.Parse(bookmarkNode.SelectSingleNode("IsDefault").InnerText);
                    var bookmark = new MelraLin.Take.Export.Dto.v12.Bookmark() { Name = name, TypeID = type, IsDefault = isDefault, TimeTicks = time };
                    bookmarks.Add(bookmark);
                }
                catch (Exception ex)
                {
                    // Attaches the raw bookmark XML to the exception data so the log shows which
                    // element failed. The loop then continues with the next bookmark.
                    ex.Data["InnerXml"] = bookmarkNode.InnerXml;
                    MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to parse bookmark.");
                }
            }
            
            take.Data.Bookmarks = new Bookmarks()
            {
                Bookmark = bookmarks
            };
        }

        /// <summary>
        /// Sets take.Club only when both a Type that parses as ClubTypeEnum and a Name are present.
        /// In every other case, including a caught exception, Club keeps its previous value.
        /// </summary>
        private static void ImportClubValue(XmlNode takeNode, MelraLin.Take.Export.Dto.v12.Take take)
        {
            ArgumentNullException.ThrowIfNull(take);
            
            try
            {
                var clubNode = takeNode.SelectSingleNode("Club");
                if (clubNode == null)
                {
                    return;
                }

                var type = MelraLin.Utils.EnumUtils.TryParse<ClubTypeEnum>(clubNode.SelectSingleNode("Type")?.InnerText, true);
                var name = clubNode.SelectSingleNode("Name")?.InnerText;
                if (type == null || name == null)
                {
                    return;
                }

                take.Club = new Club()
                {
                    Type = type.Value,
                    Name = name
                };
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to import Club value");
            }
        }

        /// <summary>
        /// Copies the Comment text unchanged. A missing node leaves take.Comment as it was.
        /// </summary>
        private static void ImportCommentValue(XmlNode takeNode, MelraLin.Take.Export.Dto.v12.Take take)
        {
            try
            {
                var commentNode = takeNode.SelectSingleNode("Comment");
                if (commentNode == null)
                {
                    return;
                }
                
                take.Comment = commentNode.InnerText;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// Reads Date as a tick count labelled UTC through ConvertDateTimeFromString. A missing or
        /// unparseable value falls back to DateTime.UtcNow instead of failing the import.
        /// </summary>
        private static DateTime ImportDateValue(XmlNode takeNode)
        {
            try
            {
                var dateNode = takeNode.SelectSingleNode("Date");
                if (dateNode == null)
                {
                    MotionCatalyst.Logging.Log.Model.Warn("No Date in take node. Using DateTime.UtcNow.");
                    return DateTime.UtcNow;
                }

                return ConvertDateTimeFromString(dateNode.InnerText);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to get take data value. Using DateTime.UtcNow.");
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Converts PhaseInfo into bookmarks for takes of export version 10 or lower. A take
        /// without PhaseInfo gets no bookmarks, and any error from parsing or conversion is logged
        /// and leaves Bookmarks unset.
        /// </summary>
        private static void ImportPhaseInfoAsBookmarks_LegacyV10(XmlNode dataNode, MelraLin.Take.Export.Dto.v12.Take take)
        {
            try
            {
                var phaseNode = dataNode.SelectSingleNode("PhaseInfo");
                if (phaseNode == null)
                {
                    return;
                }

                var phases = ParsePhaseInfo(phaseNode);
                AddBookmarksToTakeFromSwingPhases(take, phases);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// Maps the exact strings OneStar, TwoStars and ThreeStars to the rating enum. Matching is
        /// case-sensitive, so "onestar" or any other text becomes Unrated. A missing node leaves
        /// the rating unchanged.
        /// </summary>
        private static void ImportRatingValue(XmlNode takeNode, MelraLin.Take.Export.Dto.v12.Take take)
        {
            try
            {
                var ratingNode = takeNode.SelectSingleNode("Rating");
                if (ratingNode == null)
                {
                    MotionCatalyst.Logging.Log.Model.Info("No Rating in take(in xml file)");
                    return;
                }

                switch (ratingNode.InnerText)
                {
                    case "OneStar":
                        take.Rating = RatingEnum.OneStar;
                        break;
                    case "TwoStars":
                        take.Rating = RatingEnum.TwoStars;
                        break;
                    case "ThreeStars":
                        take.Rating = RatingEnum.ThreeStars;
                        break;
                    default:
                        take.Rating = RatingEnum.Unrated;
                        break;
                }
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// Reads each Clip under VideoClips into a Clip DTO and assigns the whole list only at the
        /// end. One clip that fails to convert, for example with a Rotation of "abc", therefore
        /// drops every clip and leaves VideoClips unset.
        /// </summary>
        private static void ImportVideoClips(XmlNode dataNode, Data hwData)
        {
            var videoClipsNode = dataNode.SelectSingleNode("VideoClips");
            if (videoClipsNode == null)
            {
                MotionCatalyst.Logging.Log.Model.Warn("No launch VideoClips (video data) in take (in xml file)");
                return;
            }

            try
            {
                var clipNodes = videoClipsNode.SelectNodes("Clip");
                if (clipNodes == null)
                {
                    return;
                }

                var clips = new List<Clip>();
                foreach (XmlNode clipNode in clipNodes)
                {
                    string sourceTypeText = SelectData(clipNode, "OriginalSourceType");
                    VideoSourceTypeEnum sourceType;
                    // Enum.TryParse handles names that match the enum in any letter case. The
                    // switch maps names that do not, such as "GigE" to ProsilicaGigE and "DV" to
                    // Firewire_DV. Unknown or missing text becomes the enum's default value.
                    if (!Enum.TryParse(sourceTypeText, ignoreCase: true, out sourceType))
                    {
                        switch(sourceTypeText)
                        {
                        case "GigE":
                        case "ProsilicaGigE":
                            sourceType = VideoSourceTypeEnum.ProsilicaGigE;
                            break;
                        case "DirectShow":
                            sourceType = VideoSourceTypeEnum.DirectShow;
                            break;
                        case "File":
                            sourceType = VideoSourceTypeEnum.File;
                            break;
                        case "DV":
                            sourceType = VideoSourceTypeEnum.Firewire_DV;
                            break;
                        case "PointGrey":
                            sourceType = VideoSourceTypeEnum.PointGrey;
                            break;
                        case "IDSUEye":
                            sourceType = VideoSourceTypeEnum.IDSUEye;
                            break;
                        default:
                            sourceType = default;
                            break;
                        }
                    }

                    // Only the file names are copied. This method does not check that the video or
                    // thumbnail files exist in the folder.
                    var videoFileName = SelectData(clipNode, "VideoFilename");
                    var thumbnailFileName = SelectData(clipNode, "ThumbnailFilename");
                    var clip = new Clip()
                    {
                        Name = SelectData(clipNode, "Name"),
                        Angle = SelectData(clipNode, "Angle"),
                        OriginalSourceType = sourceType,
                        Flip = Convert.ToBoolean(SelectData(clipNode, "Flip")),
                        Mirror = Convert.ToBoolean(SelectData(clipNode, "Mirror")),
                        Rotation = Convert.ToInt16(SelectData(clipNode, "Rotation")),
                        VideoFilename = videoFileName,
                        ThumbnailFilename = thumbnailFileName
                    };

                    clips.Add(clip);
                }

                hwData.VideoClips = new VideoClips { Clip = clips };
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, $"Failed");
            }
        }
        
        /// <summary>
        /// Rebuilds force plate samples from XML. Each Channel's DataInfo entries become
        /// time-stamped forces in kilograms-force, and the channels are fed to a muxer keyed by
        /// their Id. Each muxed frame becomes a RawForceSample holding the channel indices, their
        /// values and the time of the first channel. The result always uses version V0, device type
        /// AMTI and zero rotation. On an exception the error is logged, and the sample list is
        /// empty if the failure comes before the muxed frames are added.
        /// </summary>
        private static MelraLin.Collect.Core.ForcePlate.ForceData ParseForcePlateData(XmlNode forcePlateNode)
        {
            var rotation = Angle.FromDegrees(0);
            var forcePlateDatasamples = new List<RawForceSample>();
            try
            {
                var channelNodes = forcePlateNode.SelectSingleNode("Channels")?.SelectNodes("Channel");
                if (channelNodes != null)
                {
                    var muxer = new MultiChannelFrameMuxer<TimeSample<float>>();
                    foreach (XmlNode channelNode in channelNodes)
                    {
                        var idNode = channelNode.SelectSingleNode("Id");
                        if (idNode != null)
                        {
                            // The channel Id must be an integer and becomes the channel index
                            // given to the muxer. A channel without an Id node is skipped
                            // entirely.
                            var channelIndex = int.Parse(idNode.InnerText, CultureInfo);
                            var channelSamples = new List<TimeSample<UnitsNet.Force>>();
                            var dataInfoNodes = channelNode.SelectNodes("DataInfo");
                            if (dataInfoNodes != null)
                            {
                                foreach (XmlNode dataInfoNode in dataInfoNodes)
                                {
                                    var timeNode = dataInfoNode.SelectSingleNode("Time");
                                    var unitNode = dataInfoNode.SelectSingleNode("Unit");
                                    var valueNode = dataInfoNode.SelectSingleNode("Value");
                                    if (unitNode != null && valueNode != null && timeNode != null)
                                    {
                                        var value = double.Parse(valueNode.InnerText, CultureInfo);
                                        var unitToParse = unitNode.InnerText;
                                        // Entries whose unit text contains "Seconds" are skipped,
                                        // so only force entries reach the unit parser.
                                        if (unitToParse.Contains("Seconds"))
                                        {
                                            continue;
                                        }
                                        else if (KilogramUnitText.Contains(unitToParse.ToLowerInvariant()))
                                        {
                                            unitToParse = "kgf";
                                        }
                                        var unit = UnitsNet.UnitsNetSetup.Default.UnitParser.Parse<ForceUnit>(unitToParse, CultureInfo);
                                        
                                        var force = Force.From(value, unit);
                                        // Time is read as whole milliseconds, so "250" becomes 250
                                        // ms. A decimal such as "250.5" makes Convert.ToInt64
                                        // throw, which ends parsing for the whole plate.
                                        TimeSpan time = TimeSpan.FromMilliseconds(Convert.ToInt64(timeNode.InnerText, CultureInfo));
                                        var sample = new TimeSample<UnitsNet.Force>(time, force);

                                        channelSamples.Add(sample);
                                    }
                                }
                            }

                            // All forces are converted to float kilograms-force before muxing, so
                            // channels recorded in newtons and in kgf end up in one unit. For
                            // example, 98.0665 N becomes 10f.
                            var convert = channelSamples.Select(d => new TimeSample<float>(d.Time, (float)d.Data.KilogramsForce));
                            muxer.EnqueueChannelSamples(channelIndex, convert);
                        }
                    }

                    // Frames are formed using the Skip strategy for missing frames. The Select
                    // below is lazy and only runs when AddRange enumerates it.
                    var frames = muxer.Mux(MissingFrameMuxStrategy.Skip);
                    var convertedSamples = frames.Select(s => new RawForceSample(s.ChannelIndices.ToArray(), s.ChannelSamples.Select(v => v.Data).ToArray(), s.FirstOrDefault().Value.Time));
                    forcePlateDatasamples.AddRange(convertedSamples);
                }
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, $"Failed");
            }

            var forceData = new MelraLin.Collect.Core.ForcePlate.ForceData(ForcePlateDataVersion.V0, ForcePlateDeviceType.AMTI, rotation, forcePlateDatasamples);
            return forceData;
        }

        /// <summary>
        /// Builds a dictionary from Phase nodes keyed by Name, reading Start and End as
        /// milliseconds with en-US parsing; for example, Start "120.5" gives 120.5 ms. A duplicate
        /// or missing Name makes Dictionary.Add throw. That error, or any parse error, makes the
        /// method return null rather than a partial dictionary.
        /// </summary>
        private static Dictionary<string, DBTimeInterval> ParsePhaseInfo(XmlNode phaseInfoNode)
        {
            var phases = new Dictionary<string, DBTimeInterval>();
            try
            {
                var phaseNodes = phaseInfoNode.SelectNodes("Phase");
                if (phaseNodes != null)
                {
                    foreach (XmlNode phaseNode in phaseNodes)
                    {
                        var start = TimeSpan.FromMilliseconds(double.Parse(SelectData(phaseNode, "Start"), CultureInfo));
                        var end = TimeSpan.FromMilliseconds(double.Parse(SelectData(phaseNode, "End"), CultureInfo));
                        var interval = new DBTimeInterval(start, end);
                        phases.Add(SelectData(phaseNode, "Name"), interval);
                    }
                }
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Debug(ex, "Failed");
                return null;
            }
            return phases;
        }

        /// <summary>
        /// Converts XML stance samples into PressureData for the pad that belongs to the sensor
        /// plate version. It returns null when that version has no pressure pad, when there are no
        /// StanceSample nodes, or when the grid size cannot be found. Otherwise each sample is read
        /// into a grid of rows by cols, sized from the first sample, with its own cell spacing and
        /// time stamp. A sample without TimeStamp is dropped, and an exception stops the loop but
        /// keeps the samples already read.
        /// </summary>
        private static PressureData ParsePressurePadData(XmlNode pressurePadDataNode, int motionPlateVersion)
        {
            var versionInfo = SensorPlateVersions.GetFromVersionNumber(motionPlateVersion);
            var padVersion = versionInfo.PressurePad;
            if (padVersion == null)
            {
                return null;
            }

            var layout = TelnoRen.Model.Hardware.PressurePadLayoutFactory.Create(padVersion);
            var stanceSamples = pressurePadDataNode.SelectNodes("StanceSample");
            if (stanceSamples == null || stanceSamples.Count <= 0)
            {
                return null;
            }

            var pressureSamples = new List<PressureSample>();
            GetRowAndColumnCount(stanceSamples, out int rows, out int cols);
            if (rows == -1 || cols == -1)
            {
                return null;
            }
            try
            {
                foreach (XmlNode stanceSample in stanceSamples)
                {
                    var rowNodes = stanceSample.SelectNodes("Row");
                    if (rowNodes == null)
                    {
                        return null;
                    }
                    
                    // Every frame gets a grid the size of the first sample. Rows or columns
                    // shorter than that stay 0. A later sample with more rows or columns throws
                    // IndexOutOfRangeException, which ends the loop at that sample.
                    var raw = new int[rows,cols];
                    int r = 0;

                    foreach (var rowNode in rowNodes)
                    {
                        
                        var dataNodes = ((XmlNode) rowNode).SelectNodes("Data");
                        int c = 0;
                        if (dataNodes != null)
                        {                       
                            foreach (XmlNode dataNode in dataNodes)
                            {
                                raw[r,c] = Convert.ToInt32(dataNode.InnerText);
                                c++;
                            }
                        }
                        r++;
                    }

                    // Spacing starts at the layout's value and is replaced only when both X and Y
                    // are present and parse. Any failure in this block is ignored and the layout
                    // value is kept.
                    var cellSpacing = layout.CellSpacing;
                    try
                    {
                        var cellSpacingNode = stanceSample.SelectSingleNode("CellSpacing");
                        if (cellSpacingNode != null)
                        {
                            var xText = cellSpacingNode.SelectSingleNode("X")?.InnerText;
                            var yText = cellSpacingNode.SelectSingleNode("Y")?.InnerText;

                            // Replace ',' with '.' since parsing will fail otherwise
                            xText = xText?.Replace(',', '.');
                            yText = yText?.Replace(',', '.');

                            // Example: X "0,01" and Y "0,02" become "0.01" and "0.02" after the
                            // replacement, giving a spacing of 0.01 m by 0.02 m.
                            if (xText != null && yText != null)
                            {
                                var x = double.Parse(xText, CultureInfo);
                                var y = double.Parse(yText, CultureInfo);
                                cellSpacing = Length2d.FromMeters(x, y);
                            }
                        }
                    }
                    catch
                    {
                        // ignore
                    }

                    var timeStampString = stanceSample.SelectSingleNode("TimeStamp")?.InnerText;
                    if (timeStampString != null)
                    {
                        // Only the first comma is removed: "1,250" becomes "1250", a time of 1250
                        // ms. A value with two commas, such as "1,250,000", keeps one comma and
                        // fails to convert, which ends the loop.
                        if (timeStampString.Contains(','))
                        {
                            int spaceReplacementIndex = timeStampString.IndexOf(',');
                            timeStampString = timeStampString.Remove(spaceReplacementIndex, 1);
                        }

                        var time = TimeSpan.FromMilliseconds(Convert.ToInt32(timeStampString));

                    
                        var pressureSample = new PressureSample(raw, cellSpacing, null, 1, time);
                       pressureSamples.Add(pressureSample);
                    }
                }

            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, $"Failed");
            }
            // Returned even when the catch ran, so callers can get PressureData with fewer samples
            // than there are StanceSample nodes, or with none.
            return new PressureData(pressureSamples);
        }

        /// <summary>
        /// Reads the StudentData children into a StudentData DTO. A missing node or any exception
        /// gives a placeholder student named "Default" "Default". A missing Firstname or Lastname
        /// makes Trim throw on null and also gives the placeholder. Links is true only for the
        /// exact text "True", so "true" reads as false.
        /// </summary>
        private static StudentData ParseStudentData(XmlNode takeNode)
        {
            var studentDataNode = takeNode.SelectSingleNode("StudentData");
            if (studentDataNode == null)
            {
                MotionCatalyst.Logging.Log.Model.Warn("No StudentData in take node.");
                return new StudentData
                {
                    Firstname = "Default",
                    Lastname = "Default"
                };
            }

            try
            {
                var firstname = SelectData(studentDataNode, "Firstname").Trim();
                var lastname = SelectData(studentDataNode, "Lastname").Trim();
                var birthYear = SelectData(studentDataNode, "BirthYear");
                var address = SelectData(studentDataNode, "Address");
                var email = SelectData(studentDataNode, "Email");
                var phone = SelectData(studentDataNode, "Phone");
                var handicap = SelectData(studentDataNode, "Handicap");
                var info = SelectData(studentDataNode, "Info");
                var links = string.Equals(SelectData(studentDataNode, "Links"), "True");
                var student = new StudentData
                {
                    Firstname = firstname,
                    Lastname = lastname,
                    BirthYear = birthYear,
                    Phone = phone,
                    Email = email,
                    Links = links,
                    Address = address,
                    Handicap = handicap,
                    Info = info
                };
                return student;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed (using Default student)");
                return new StudentData
                {
                    Firstname = "Default",
                    Lastname = "Default"
                };
            }
        }

        /// <summary>
        /// Reads a required attribute as a double with en-US parsing. A missing attribute throws
        /// TakeImporterException carrying the attribute and node names, and malformed text throws
        /// from double.Parse. Both end the trajectory parse in the callers' catch.
        /// </summary>
        private static double ReadAttributeDouble(XmlNode node, string attributeName)
        {
            ArgumentNullException.ThrowIfNull(node);
            var attributeValueString = node.Attributes?[attributeName]?.Value;
            if (attributeValueString is null)
            {
                throw new TakeImporterException("Unable to parse XmlNode value.")
                    .AddData(attributeName, nameof(attributeName))
                    .AddData(node.Name, "node.Name");
            }
            return double.Parse(attributeValueString, CultureInfo);
        }
        
        /// <summary>
        /// Returns the inner text of the node at path, or null when that node is missing or has
        /// xsi:nil="true". The attribute is looked up by its literal prefixed name, so a nil marker
        /// written with another prefix is not recognized and the node's text is returned. A null
        /// parent throws NullReferenceException.
        /// </summary>
        private static string SelectData(XmlNode parent, string path)
        {
            var selectedNode = parent.SelectSingleNode(path);
            if (selectedNode != null)
            {
                var attributeNil = selectedNode.Attributes?.GetNamedItem("xsi:nil")?.Value;

                if (attributeNil == "true")
                {
                    return null;
                }

                return selectedNode.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Leaves pressure data unchanged unless the sensor plate version has a pressure pad and
        /// the data's FilterConfig is None. In that case it returns a copy, made by a with
        /// expression, carrying the pad's DefaultFilterConfig. Null input gives null.
        /// </summary>
        private static PressureData SetDefaultPressureFilterSettingsIfMissing(PressureData pressureData,
            ISensorPlateVersion sensorPlateVersion)
        {
            if (pressureData == null)
            {
                return null;
            }
            if (sensorPlateVersion.PressurePad == null)
            {
                return pressureData;
            }

            if (pressureData.FilterConfig != PressureFilterConfig.None)
            {
                return pressureData;
            }
            MotionCatalyst.Logging.Log.Model.Info($"Pressure pad filter settings missing, setting default.");
            var filterConfig = sensorPlateVersion.PressurePad.DefaultFilterConfig;

            MotionCatalyst.Logging.Log.Model.Info($"Setting filter settings: v12.Take MP={sensorPlateVersion.Version} filter={filterConfig}).");

            return pressureData with { FilterConfig = filterConfig };
        }

        /// <summary>
        /// Chooses the trajectory source by export version. Below version 9 it parses
        /// TrajectoryData points from the XML; otherwise it reads the file named by
        /// BallTrajectoryFilePath, which must resolve inside the take folder. A missing file name
        /// gives null, and any exception, including a path outside the folder, is logged and also
        /// gives null.
        /// </summary>
        private static IReadOnlyList<BallTrajectoryPoint>?
            TryGetBallTrajectory(int takeExportVersion,
                XmlNode launchMonitorDataNode,
                ITakeDataFilesService takeDataFilesService,
                DirectoryInfo dirWithFilesExtracted)
        {
            ArgumentNullException.ThrowIfNull(launchMonitorDataNode);
            ArgumentNullException.ThrowIfNull(takeDataFilesService);
            ArgumentNullException.ThrowIfNull(dirWithFilesExtracted);
            try
            {
                if (takeExportVersion < TrajectoryFilesExportVersion)
                {
                    // Parse from xml
                    return TryParseBallTrajectoryFromXml(launchMonitorDataNode);
                }
                var ballTrajectoryFileName = TryReadChildAsString(launchMonitorDataNode, childXpath: "BallTrajectoryFilePath");
                if (ballTrajectoryFileName is null)
                {
                    return null;
                }
                var ballTrajectoryFilePath = GetFilePathInsideFolder(dirWithFilesExtracted, ballTrajectoryFileName);
                return takeDataFilesService.TryGetBallTrajectory(ballTrajectoryFilePath);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Unable to parse trajectory data");
            }
            return null;
        }

        /// <summary>
        /// Uses the same version rule and error handling as TryGetBallTrajectory. It reads
        /// ClubTrajectoryData points below version 9 and the ClubTrajectoryFilePath file from
        /// version 9 on.
        /// </summary>
        private static IReadOnlyList<ClubTrajectoryPoint>?
            TryGetClubTrajectory(int takeExportVersion,
                XmlNode launchMonitorDataNode,
                ITakeDataFilesService takeDataFilesService,
                DirectoryInfo dirWithFilesExtracted)
        {
            ArgumentNullException.ThrowIfNull(launchMonitorDataNode);
            ArgumentNullException.ThrowIfNull(takeDataFilesService);
            ArgumentNullException.ThrowIfNull(dirWithFilesExtracted);
            try
            {
                if (takeExportVersion < TrajectoryFilesExportVersion)
                {
                    // Parse from xml
                    return TryParseClubTrajectoryFromXml(launchMonitorDataNode);
                }
                var clubTrajectoryFileName = TryReadChildAsString(launchMonitorDataNode, childXpath: "ClubTrajectoryFilePath");
                if (clubTrajectoryFileName is null)
                {
                    return null;
                }

                var clubTrajectoryFilePath = GetFilePathInsideFolder(dirWithFilesExtracted, clubTrajectoryFileName);
                return takeDataFilesService.TryGetClubTrajectory(clubTrajectoryFilePath);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Unable to parse trajectory data");
            }
            return null;
        }

        /// <summary>
        /// Reads the X, Y, Z and Time attributes of each TrajectoryData/Point into a list. No
        /// TrajectoryData node gives null and an empty one gives an empty list. One Point with a
        /// missing or malformed attribute discards the whole list and returns null.
        /// </summary>
        private static List<BallTrajectoryPoint>? TryParseBallTrajectoryFromXml(XmlNode launchMonitorDataNode)
        {
            ArgumentNullException.ThrowIfNull(launchMonitorDataNode);
            var trajNodes = launchMonitorDataNode.SelectSingleNode("TrajectoryData")?.SelectNodes("Point");
            if (trajNodes == null)
            {
                return null;
            }

            try
            {
                var trajectoryPoints = new List<BallTrajectoryPoint>();
                foreach (XmlNode trajNode in trajNodes)
                {
                    var x = ReadAttributeDouble(trajNode, nameof(BallTrajectoryPoint.X));
                    var y = ReadAttributeDouble(trajNode, nameof(BallTrajectoryPoint.Y));
                    var z = ReadAttributeDouble(trajNode, nameof(BallTrajectoryPoint.Z));
                    var time = ReadAttributeDouble(trajNode, nameof(BallTrajectoryPoint.Time));
                    var point = new BallTrajectoryPoint()
                    {
                        X = x,
                        Y = y,
                        Z = z,
                        Time = time
                    };
                    trajectoryPoints.Add(point);
                }

                return trajectoryPoints;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Warn(ex, "Failed to parse ball trajectory.");
            }

            return null;
        }

        /// <summary>
        /// Works like TryParseBallTrajectoryFromXml but reads ClubTrajectoryData points and also
        /// requires Speed and Offset attributes. Any failing point makes the result null.
        /// </summary>
        private static List<ClubTrajectoryPoint>? TryParseClubTrajectoryFromXml(XmlNode launchMonitorDataNode)
        {
            ArgumentNullException.ThrowIfNull(launchMonitorDataNode);
            var trajNodes = launchMonitorDataNode.SelectSingleNode("ClubTrajectoryData")?.SelectNodes("Point");
            if (trajNodes == null)
            {
                return null;
            }

            try
            {
                var trajectoryPoints = new List<ClubTrajectoryPoint>();
                foreach (XmlNode trajNode in trajNodes)
                {
                    var x = ReadAttributeDouble(trajNode, nameof(ClubTrajectoryPoint.X));
                    var y = ReadAttributeDouble(trajNode, nameof(ClubTrajectoryPoint.Y));
                    var z = ReadAttributeDouble(trajNode, nameof(ClubTrajectoryPoint.Z));
                    var speed = ReadAttributeDouble(trajNode, nameof(ClubTrajectoryPoint.Speed));
                    var offset = ReadAttributeDouble(trajNode, nameof(ClubTrajectoryPoint.Offset));
                    var time = ReadAttributeDouble(trajNode, nameof(ClubTrajectoryPoint.Time));
                    var point = new ClubTrajectoryPoint()
                    {
                        X = x,
                        Y =y,
                        Z =z,
                        Time = time,
                        Offset = offset,
                        Speed = speed
                    };
                    trajectoryPoints.Add(point);
                }

                return trajectoryPoints;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Warn(ex, "Failed to parse club trajectory data.");
            }

            return null;
        }

        /// <summary>
        /// Requires that the full path of the combined name starts with the folder's full path plus
        /// a separator, compared ignoring case. With folder C:\take, "ball.traj" passes.
        /// "..\x.traj" resolves to C:\x.traj and "..\take2\x.traj" resolves to C:\take2\x.traj;
        /// neither starts with "C:\take\", so both throw InvalidDataException. The path built by
        /// GetFilePath is returned, not the normalized full path.
        /// </summary>
        private static string GetFilePathInsideFolder(DirectoryInfo dir, string fileName)
        {
            var filePath = dir.GetFilePath(fileName);
            var fullFilePath = Path.GetFullPath(filePath);
            // Trimming and then appending exactly one separator makes C:\take and C:\take\ compare
            // the same. It also stops a sibling folder such as C:\take2 from passing as a prefix
            // match.
            var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(dir.FullName)) + Path.DirectorySeparatorChar;
            if (!fullFilePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("File name points outside the take folder: " + fileName);
            }
            return filePath;
        }

        /// <summary>
        /// The text is read as a 64-bit tick count and labelled UTC with no time zone conversion.
        /// Non-numeric text throws FormatException, and a value outside DateTime's tick range
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime ConvertDateTimeFromString(string date)
        {
            return new DateTime(Convert.ToInt64(date, CultureInfo), DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns the child's inner text, or null when the child is missing. Unlike SelectData, it
        /// does not check xsi:nil.
        /// </summary>
        private static string? TryReadChildAsString(XmlNode parent, string childXpath)
        {
            ArgumentNullException.ThrowIfNull(parent);
            ArgumentNullException.ThrowIfNull(childXpath);
            return parent.SelectSingleNode(childXpath)?.InnerText;
        }

        /// <summary>
        /// Parses an integer from the contents of the XML node. On failure returns the fallbackValue.
        /// </summary>
        /// <param name="node">Input node. May be null, in which case fallbackValue is returned</param>
        private static int ValueAsIntWithFallback(XmlNode? node, int fallbackValue)
        {
            if (node == null)
            {
                return fallbackValue;
            }

            // NumberStyles.Integer with en-US accepts surrounding white space and a leading sign,
            // so "12" and " 12 " succeed while "12.0" and an empty string fall back.
            if (!int.TryParse(node.InnerText, System.Globalization.NumberStyles.Integer, CultureInfo, out int result))
            {
                return fallbackValue;
            }

            return result;
        }

        /// <summary>
        /// Imports the force plate data if it exists.
        /// </summary>
        /// <param name="dataNode">Node holding the data</param>
        /// <param name="hwData">take's hardware data</param>
        /// <param name="studentFullName">student full name</param>
        /// <param name="takeDateTime">take timestamp</param>
        private void ImportForcePlateData(XmlNode dataNode, Data hwData, string studentFullName, DateTime takeDateTime, DirectoryInfo dirWithFiles)
        {
            ArgumentNullException.ThrowIfNull(studentFullName);
            // Assigned first so hwData.ForcePlateData is never null after this call, even when the
            // section is missing, the file is absent, or an exception is caught.
            hwData.ForcePlateData = new ForcePlateData();
            try
            {
                var forcePlateNode = dataNode.SelectSingleNode("ForcePlateData");
                if (forcePlateNode == null)
                {
                    MotionCatalyst.Logging.Log.Model.Warn("No ForcePlateData in data node");
                    return;
                }

                // Get force plate data file
                var plateDataFilePathNode = forcePlateNode.SelectSingleNode("ForcePlateDataPath");
                // A ForcePlateDataPath node means the samples are in a file from the take archive,
                // and only that file's name is kept. Without it, the samples are embedded in the
                // XML and are written to a new file.
                if (plateDataFilePathNode != null)
                {
                    string forceFilename = plateDataFilePathNode.InnerText;
                    var forceDataOldFilePath = GetFilePathInsideFolder(dirWithFiles, forceFilename);

                    if (!File.Exists(forceDataOldFilePath))
                    {
                        MotionCatalyst.Logging.Log.Model.Warn("File not found: " + forceDataOldFilePath);
                        return;
                    }

                    // The extension check is case-sensitive and uses the name from the XML.
                    // "x.dat" is converted to x.pbuf and the .pbuf name is stored, while "x.DAT"
                    // is kept as it is.
                    if (Path.GetExtension(forceFilename) == ".dat")
                    {
                        forceDataOldFilePath = MigrateForceDatFileToPbuf(forceDataOldFilePath);
                    }

                    hwData.ForcePlateData = new ForcePlateData
                    {
                        ForcePlateDataPath = Path.GetFileName(forceDataOldFilePath)
                    };
                }
                else
                {
                    // Parse from XML
                    var forceData = ParseForcePlateData(forcePlateNode);
                    // FileStorageService builds the file name from the student name and take time,
                    // and the file is placed in the extracted take folder. Only its Name is stored
                    // in the DTO.
                    var forceDataTemporaryFile = FileStorageService.GetForceDataFileName(new ForcePlateIdentifier(), studentFullName, takeDateTime);
                    var forcePlateDataFile = dirWithFiles.GetFileInfo(forceDataTemporaryFile);
                    _filesService.SaveForcePlateDataToFile(forceData, forcePlateDataFile);
                    hwData.ForcePlateData = new ForcePlateData
                    {
                        ForcePlateDataPath = forcePlateDataFile.Name
                    };
                }
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to get forceplate data");
            }
        }

        /// <summary>
        /// Converts a .dat pressure file to a .pbuf file beside it and deletes the original. Load
        /// or save errors propagate to the caller. A failed delete is only logged and the new path
        /// is still returned, so the folder can then hold both files.
        /// </summary>
        private static string? MigratePressureDatFileToPbuf(string filePath)
        {
            var pressureData = PressureDataSerializer.LoadFromDatFile(filePath);
            var newFilePath = filePath.ChangeExtension(".pbuf");
            PressureDataSerializer.SaveDataToDisk(pressureData, newFilePath);
            
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Warn(ex, "Failed to delete .dat file: " + filePath);
            }
            
            return newFilePath;
        }

        /// <summary>
        /// Force plate counterpart of MigratePressureDatFileToPbuf. The ForcePlateDataSerializer
        /// instance is disposed by the using declaration when the method returns.
        /// </summary>
        private static string? MigrateForceDatFileToPbuf(string filePath)
        {
            using var forceDataSerializer = new ForcePlateDataSerializer();
            var forceData = forceDataSerializer.LoadFromDatFile(filePath);
            var newFilePath = filePath.ChangeExtension(".pbuf");
            forceDataSerializer.SaveDataToDisk(forceData, newFilePath);
            
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Warn(ex, "Failed to delete .dat file: " + filePath);
            }

            return newFilePath;
        }

        /// <summary>
        /// Parses the launch monitor values, then gets the ball and club trajectories and saves
        /// each non-null one through the files service, storing only the returned file name. The
        /// result is assigned to hwData.LaunchMonitordata only at the end, so an exception while
        /// saving leaves launch monitor data unset altogether.
        /// </summary>
        private void ImportLaunchMonitorData(XmlNode dataNode, Data hwData, int takeExportVersion,
            ITakeDataFilesService takeDataFilesService, DirectoryInfo dirWithFiles, string studentFullName,
            DateTime takeDateTime)
        {
            try
            {
                // The element name has a lower-case d. XPath matching is case-sensitive, so an
                // element named "LaunchMonitorData" is not found and the section is treated as
                // missing.
                var launchMonitorDataNode = dataNode.SelectSingleNode("LaunchMonitordata");
                if (launchMonitorDataNode == null)
                {
                    MotionCatalyst.Logging.Log.Model.Info("No LaunchMonitordata in data node");
                    return;
                }

                var trackmanData = ParseLaunchMonitorData(launchMonitorDataNode, takeExportVersion);
                var ballTrajectory = TryGetBallTrajectory(takeExportVersion: takeExportVersion,
                    launchMonitorDataNode: launchMonitorDataNode,
                    takeDataFilesService, dirWithFiles);
                // Trajectories read from an existing file in version 9 and later also go through
                // SaveBallTrajectoryToFile. The DTO then stores the file name that this call
                // returns.
                if (ballTrajectory != null)
                {
                    var filePath =
                        takeDataFilesService.SaveBallTrajectoryToFile(dirWithFiles, studentFullName, takeDateTime, ballTrajectory);
                    trackmanData.BallTrajectoryFilePath = Path.GetFileName(filePath);
                }
                var clubTrajectory = TryGetClubTrajectory(takeExportVersion: takeExportVersion,
                    launchMonitorDataNode: launchMonitorDataNode,
                    takeDataFilesService, dirWithFiles);
                if (clubTrajectory != null)
                {
                    var filePath =
                        takeDataFilesService.SaveClubTrajectoryToFile(dirWithFiles, studentFullName, takeDateTime, clubTrajectory);
                    trackmanData.ClubTrajectoryFilePath = Path.GetFileName(filePath);
                }
                hwData.LaunchMonitordata = trackmanData;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to get launch monitor data");
            }
        }

        /// <summary>
        /// Parses OnlineID as an int using the current culture. Text that is not an integer is
        /// logged and OnlineID stays unchanged.
        /// </summary>
        private static void ImportOnlineIDValue(XmlNode takeNode, MelraLin.Take.Export.Dto.v12.Take take)
        {
            try
            {
                var onlineIDNode = takeNode.SelectSingleNode("OnlineID");
                if ((onlineIDNode != null) && (onlineIDNode.InnerText != null))
                {
                    take.OnlineID = int.Parse(onlineIDNode.InnerText);
                }
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// Follows the same pattern as ImportForcePlateData for pressure data. StanceData is set to
        /// an empty object first, and a StanceDataFilePath keeps the archived file, converting .dat
        /// to .pbuf. Without a path, the samples are parsed from XML, given default filter settings
        /// when missing, and written to a new file.
        /// </summary>
        private void ImportPressureData(XmlNode dataNode, Data hwData, string studentFullName, DateTime takeDateTime, DirectoryInfo dirWithFiles)
        {
            ArgumentNullException.ThrowIfNull(studentFullName);
            hwData.StanceData = new StanceData();
            try
            {
                var stanceDataNode = dataNode.SelectSingleNode("StanceData");
                if (stanceDataNode == null)
                {
                    MotionCatalyst.Logging.Log.Model.Warn("No StanceData(pressure data) in data node");
                    return;
                }

                // Get the filename of the stance data, which is located in the zipped file. This is necessary to read the file properly...
                var plateDataFilePathNode = stanceDataNode.SelectSingleNode("StanceDataFilePath");
                if (plateDataFilePathNode != null)
                {
                    // Load pressure data from the file created while unzipping
                    string pressureDataFilename = plateDataFilePathNode.InnerText;
                    var pressureDataOldFilePath = GetFilePathInsideFolder(dirWithFiles, pressureDataFilename);

                    if (!File.Exists(pressureDataOldFilePath))
                    {
                        MotionCatalyst.Logging.Log.Model.Warn("File not found: " + pressureDataOldFilePath);
                        return;
                    }

                    if (Path.GetExtension(pressureDataFilename) == ".dat")
                    {
                        pressureDataOldFilePath = MigratePressureDatFileToPbuf(pressureDataOldFilePath);
                    }

                    hwData.StanceData = new StanceData
                    {
                        StanceDataFilePath = Path.GetFileName(pressureDataOldFilePath)
                    };
                }
                else
                {
                    // parse from XML
                    var pressureData = ParsePressurePadData(stanceDataNode, hwData.MotionPlateVersion);
                    // Null here means the sensor plate version has no pressure pad, there are no
                    // samples, or the grid size could not be found. StanceData then stays the
                    // empty object set above.
                    if (pressureData == null)
                    {
                        return;
                    }

                    var versionInfo = SensorPlateVersions.GetFromVersionNumber(hwData.MotionPlateVersion);
                    // The version number was already checked against the supported range in
                    // GetSensorPlateVersion, so the same version is looked up here as in
                    // ParsePressurePadData.
                    pressureData = SetDefaultPressureFilterSettingsIfMissing(pressureData, versionInfo);
                    var pressureDataTemporaryFile = FileStorageService.GetPressureDataFileName(new PressurePadIdentifier(),
                        studentFullName, takeDateTime);
                    var pressureDataFile = dirWithFiles.GetFileInfo(pressureDataTemporaryFile);
                    _filesService.SavePressureDataToFile(pressureData, pressureDataFile);
                    hwData.StanceData = new StanceData
                    {
                        StanceDataFilePath = pressureDataFile.Name
                    };
                }
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to import StanceData(pressure data)");
            }
        }

        /// <summary>
        /// A missing SportID means Golf. A present value that is not a SportEnum name or number
        /// becomes None, and names are matched case-sensitively.
        /// </summary>
        private void ImportSportValue(XmlNode takeNode, MelraLin.Take.Export.Dto.v12.Take take)
        {
            try
            {
                var sportNode = takeNode.SelectSingleNode("SportID");
                if (sportNode == null)
                {
                    take.SportID = SportEnum.Golf;
                    return;
                }

                var sport = Enum.TryParse<SportEnum>(sportNode.InnerText, out var tempSport)
                    ? tempSport
                    : SportEnum.None;
                take.SportID = sport;
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// Builds the launch monitor DTO from the XML. The device type is resolved first in its own
        /// try: Trackman when the node is missing and Unknown when it does not parse. The remaining
        /// sections share one try, so the first failure leaves later sections unset while the type
        /// and any earlier sections remain.
        /// </summary>
        private MelraLin.Take.Export.Dto.v12.LaunchMonitordata ParseLaunchMonitorData(XmlNode launchMonitorDataNode,
            int takeExportVersion)
        {
            MelraLin.Take.Export.Dto.v12.LaunchMonitordata trackmanData = new MelraLin.Take.Export.Dto.v12.LaunchMonitordata();
            var typeNode = launchMonitorDataNode.SelectSingleNode("LaunchMonitorType");
            if (typeNode != null)
            {
                try
                {
                    // "ForeSight" is mapped by hand because Enum.Parse is case-sensitive and the
                    // enum member is spelled Foresight. Every other name must match a member
                    // exactly.
                    if (typeNode.InnerText == "ForeSight")
                    {
                        trackmanData.LaunchMonitorType = LaunchMonitorTypeEnum.Foresight;
                    }
                    else
                    {
                        trackmanData.LaunchMonitorType = Enum.Parse<LaunchMonitorTypeEnum>(typeNode.InnerText);
                    }
                }
                catch (Exception)
                {
                    MotionCatalyst.Logging.Log.Model.Error("Failed to parse parse launch monitor device type: " + typeNode.InnerText);
                    trackmanData.LaunchMonitorType = LaunchMonitorTypeEnum.Unknown;
                }
            }
            else
            {
                MotionCatalyst.Logging.Log.Model.Info("No LaunchMonitorType in take, have to default to Trackman to support old takes");
                trackmanData.LaunchMonitorType = LaunchMonitorTypeEnum.Trackman;
            }

            try
            {
                var landingFlatImpactNode = launchMonitorDataNode.SelectSingleNode("LandingFlatImpact");
                trackmanData.LandingFlatImpact = new MelraLin.Take.Export.Dto.v12.LandingFlatImpact
                {
                    Carry = Convert.ToDouble(SelectData(landingFlatImpactNode, "Carry"), CultureInfo),
                    HorizontalAngle = Convert.ToDouble(SelectData(landingFlatImpactNode, "HorizontalAngle"), CultureInfo),
                    Side = Convert.ToDouble(SelectData(landingFlatImpactNode, "Side"), CultureInfo),
                    Speed = Convert.ToDouble(SelectData(landingFlatImpactNode, "Speed"), CultureInfo),
                    Time = Convert.ToDouble(SelectData(landingFlatImpactNode, "Time"), CultureInfo),
                    Valid = Convert.ToBoolean(SelectData(landingFlatImpactNode, "Valid"), CultureInfo),
                    VerticalAngle = Convert.ToDouble(SelectData(landingFlatImpactNode, "VerticalAngle"), CultureInfo),
                };

                var landingLastMeasuredNode = launchMonitorDataNode.SelectSingleNode("LandingLastMeasured");
                trackmanData.LandingLastMeasured = new MelraLin.Take.Export.Dto.v12.LandingLastMeasured
                {
                    Carry = Convert.ToDouble(SelectData(landingLastMeasuredNode, "Carry"), CultureInfo),
                    HorizontalAngle = Convert.ToDouble(SelectData(landingLastMeasuredNode, "HorizontalAngle"), CultureInfo),
                    Side = Convert.ToDouble(SelectData(landingLastMeasuredNode, "Side"), CultureInfo),
                    Speed = Convert.ToDouble(SelectData(landingLastMeasuredNode, "Speed"), CultureInfo),
                    Time = Convert.ToDouble(SelectData(landingLastMeasuredNode, "Time"), CultureInfo),
                    Valid = Convert.ToBoolean(SelectData(landingLastMeasuredNode, "Valid"), CultureInfo),
                    VerticalAngle = Convert.ToDouble(SelectData(landingLastMeasuredNode, "VerticalAngle"), CultureInfo),
                };

                var landingTotalNode = launchMonitorDataNode.SelectSingleNode("LandingTotal");
                trackmanData.LandingTotal = new MelraLin.Take.Export.Dto.v12.LandingTotal
                {
                    Carry = Convert.ToDouble(SelectData(landingTotalNode, "Carry"), CultureInfo),
                    HorizontalAngle = Convert.ToDouble(SelectData(landingTotalNode, "HorizontalAngle"), CultureInfo),
                    Side = Convert.ToDouble(SelectData(landingTotalNode, "Side"), CultureInfo),
                    Speed = Convert.ToDouble(SelectData(landingTotalNode, "Speed"), CultureInfo),
                    Time = Convert.ToDouble(SelectData(landingTotalNode, "Time"), CultureInfo),
                    Valid = Convert.ToBoolean(SelectData(landingTotalNode, "Valid"), CultureInfo),
                    VerticalAngle = Convert.ToDouble(SelectData(landingTotalNode, "VerticalAngle"), CultureInfo),
                };

                var launchDataNode = launchMonitorDataNode.SelectSingleNode("LaunchData");

                // Only GaldaRio data from export version 5 or older enters this branch; there
                // the landing time is taken from the last trajectory point.
                if(trackmanData.LaunchMonitorType == LaunchMonitorTypeEnum.GaldaRio && takeExportVersion <= 5)
                {
                    // the trajectory file path was not set on legacy formats
                    var traj = TryParseBallTrajectoryFromXml(launchMonitorDataNode);
                    // Example: a trajectory whose last point has Time 5.8 sets LandingTotal.Time
                    // to 5.8, replacing the value read from LandingTotal/Time. An empty or
                    // unreadable trajectory leaves the value as it was read.
                    if (traj != null && traj.Any())
                    {
                        trackmanData.LandingTotal.Time = traj[^1].Time;
                    }
                }

                trackmanData.LaunchData = new MelraLin.Take.Export.Dto.v12.LaunchData
                {
                    AttackAngle = SelectData(launchDataNode, "AttackAngle").GetValueOrNull<double>(CultureInfo),
                    BallHorizontalAngle = SelectData(launchDataNode, "BallHorizontalAngle").GetValueOrNull<double>(CultureInfo),
                    BallSpeed = SelectData(launchDataNode, "BallSpeed").GetValueOrNull<double>(CultureInfo),
                    BallVerticalAngle = SelectData(launchDataNode, "BallVerticalAngle").GetValueOrNull<double>(CultureInfo),
                    ClubPath = SelectData(launchDataNode, "ClubPath").GetValueOrNull<double>(CultureInfo),
                    ClubSpeed = SelectData(launchDataNode, "ClubSpeed").GetValueOrNull<double>(CultureInfo),
                    DynamicLoft = SelectData(launchDataNode, "DynamicLoft").GetValueOrNull<double>(CultureInfo),
                    FaceAngle = SelectData(launchDataNode, "FaceAngle").GetValueOrNull<double>(CultureInfo),
                    SmashFactor = SelectData(launchDataNode, "SmashFactor").GetValueOrNull<double>(CultureInfo),
                    SpinAxisHorizontal = SelectData(launchDataNode, "SpinAxisHorizontal").GetValueOrNull<double>(CultureInfo),
                    SpinAxisVertical = SelectData(launchDataNode, "SpinAxisVertical").GetValueOrNull<double>(CultureInfo),
                    SpinRate = SelectData(launchDataNode, "SpinRate").GetValueOrNull<double>(CultureInfo),
                    SwingPlaneHorizontal = SelectData(launchDataNode, "SwingPlaneHorizontal").GetValueOrNull<double>(CultureInfo),
                    SwingPlaneVertical = SelectData(launchDataNode, "SwingPlaneVertical").GetValueOrNull<double>(CultureInfo),
                    SideSpinMagnitude = SelectData(launchDataNode, "SideSpinMagnitude").GetValueOrNull<double>(CultureInfo),
                    BackSpinMagnitude = SelectData(launchDataNode, "BackSpinMagnitude").GetValueOrNull<double>(CultureInfo),
                    DCOR = SelectData(launchDataNode, "DCOR").GetValueOrNull<double>(CultureInfo),
                    ImpactElevation = SelectData(launchDataNode, "ImpactElevation").GetValueOrNull<double>(CultureInfo),
                };
            }
            catch (Exception ex)
            {
                MotionCatalyst.Logging.Log.Model.Error(ex, "Failed to load launch monitor data from XML file");
            }
            // Always returns the DTO, only partly filled if parsing failed, so
            // ImportLaunchMonitorData never receives null from here.
            return trackmanData;
        }
    }
}
