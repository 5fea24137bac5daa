/*
 * Rebuilds a Take from a folder holding an extracted take export. It reads data.xml, checks the
 * exporter version, then fills the take and its hardware Data section by section. Import is the
 * only entry point: it creates the Data object first, because the motion plate version stored on
 * it chooses the pressure pad layout used later, and then runs each section importer in a fixed
 * order. Most section importers catch and log their own errors, so a broken section stays empty or
 * at its default while the rest still loads. Sample data stored inline, or in .dat files, is
 * rewritten as files in the same folder, and only bare file names are kept on the take.
 */
using System.Globalization;
using System.Xml;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Model.Persistence.FileStorage.Forceplate;
using TelnoRen.Model.Persistence.FileStorage.PressurePad;
using TelnoRen.Model.Hardware;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Utilities.Sampling.Muxing;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Model.Interfaces.Persistence.DB;
using MelraLin.Take.Export.Dto.v12;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using UnitsNet;
using MelraLin.Video.Core;
using UnitsNet.Units;

namespace TelnoRen.Model.Persistence.Export;

/// <summary>
/// Holds no state besides the injected files service and read-only static values, and each Import
/// call builds a fresh Take from the folder it is given.
/// </summary>
public sealed class TakeImporterV11OrLess
{
    /// <summary>
    /// Highest ExporterVersion accepted. Takes with a larger number are refused. Takes with no
    /// readable number are treated as this version, so they follow the newest parsing paths:
    /// file-based trajectories and Bookmark elements.
    /// </summary>
    private const int LatestSupportedExporterVersion = 15;

    /// <summary>
    /// Used to write force and pressure sample files and to load and save trajectory files. The
    /// constructor rejects null, so later calls use it without checks.
    /// </summary>
    private readonly ITakeDataFilesService _filesService;
    /// <summary>
    /// Fixed en-US culture for number parsing, so values written with a '.' decimal separator read
    /// the same whatever the machine's locale; for example "1.5" parses to 1.5 instead of being
    /// read with a comma-decimal culture's rules.
    /// </summary>
    private static readonly CultureInfo CultureInfo = new CultureInfo("en-US");
    /// <summary>
    /// Lower-case unit names that ParseForcePlateData rewrites to "kgf" before handing the unit
    /// text to the UnitsNet force unit parser, which expects a force abbreviation rather than a
    /// mass name.
    /// </summary>
    private static readonly string[] KilogramUnitText = { "kg", "kilogram" };

    public TakeImporterV11OrLess(ITakeDataFilesService filesService)
    {
        _filesService = filesService ?? throw new ArgumentNullException(nameof(filesService));
    }

    /// <summary>
    /// Returns the rebuilt take, or null when anything outside the per-section handlers fails: a
    /// missing or malformed data.xml, a missing Take or Data element, a malformed session date, or
    /// an exporter version newer than supported.
    /// </summary>
    public Take? Import(DirectoryInfo dirWithTakeFilesExtracted)
    {
        Log.Model.Info("Starting import of " + dirWithTakeFilesExtracted);
        string takeDirPath = dirWithTakeFilesExtracted.FullName;

        try
        {
            var document = new XmlDocument();
            // Only the data.xml at the folder root is read. A missing file or invalid XML throws
            // here and ends in the catch below, which returns null.
            document.Load(Path.Combine(takeDirPath, "data.xml"));

            // SelectSingleNode with a bare name matches only a direct child of the document, so
            // Take must be the root element.
            var takeNode = document.SelectSingleNode("Take");
            if (takeNode == null)
                throw new XmlException("Missing XML node: Take");

            // A missing or non-integer ExporterVersion falls back to the latest supported value.
            // For example, a take with ExporterVersion 8 keeps 8 and later reads inline XML
            // trajectories, while one with no such element counts as 15.
            int takeExportVersion = ValueAsIntWithFallback(takeNode.SelectSingleNode("ExporterVersion"), LatestSupportedExporterVersion);
            if (takeExportVersion > LatestSupportedExporterVersion)
            {
                Log.Model.Warn($"User tried to open a take of export version {takeExportVersion}, but the current implementation only supports up to version {LatestSupportedExporterVersion}. The take will not be imported.");
                // This exception is also caught by the handler below, so callers only see a null
                // result and the message only reaches the log.
                throw new TakeImportException("A newer version of TelnoRen is required to open this take", takeDirPath, null);
            }

            var dataNode = takeNode.SelectSingleNode("Data");
            if (dataNode == null)
                throw new XmlException("Missing XML node: Take.Data");

            // Session, hardware data, student and date are read first because later steps depend
            // on them. The Data object carries the motion plate version needed by the pressure
            // import, and the student name and take date are used to name the sample files written
            // during import.
            var session = GetSessionOrCreateDefault(takeNode);
            var hwData = CreateImportHardwareData(dataNode);
            var studentData = ParseStudentData(takeNode);
            // This Student is built only to obtain FullName for the launch monitor trajectory
            // files; the take itself stores StudentData.
            var student = new Student(studentData.Firstname, studentData.Lastname, studentData.BirthYear, studentData.Handicap, studentData.Phone, studentData.Email, studentData.Links, studentData.Info, studentData.Address, null, 0, null, null, null);
            DateTime takeDateTime = ImportDateValue(takeNode);

            var take = new Take()
            {
                Data = hwData,
                Session = session,
                DateTicks = takeDateTime.Ticks,
                StudentData = studentData
            };

            // The force and pressure file names are built from this plain first-plus-last
            // concatenation, while the trajectory files get Student.FullName.
            string studentFullName = studentData.Firstname + " " + studentData.Lastname;

            // Most of these calls leave the take's value unchanged or set a default when an
            // element is missing, and catch and log their own errors, so one bad value does not
            // stop the sections after it.
            ImportRatingValue(takeNode, take);
            ImportCommentValue(takeNode, take);
            ImportClubValue(takeNode, take);
            ImportSportValue(takeNode, take);
            ImportOnlineIDValue(takeNode, take);
            // Force, pressure and launch monitor imports may create new files in the take folder,
            // so they receive the folder together with the name and date used to name those files.
            ImportForcePlateData(dataNode, hwData, studentFullName, takeDateTime, dirWithTakeFilesExtracted);
            ImportPressureData(dataNode, hwData, studentFullName, takeDateTime, dirWithTakeFilesExtracted);
            ImportLaunchMonitorData(dataNode, hwData, takeExportVersion, _filesService, dirWithTakeFilesExtracted, student.FullName, takeDateTime);
            // For exporter versions up to 10, bookmarks are derived from legacy PhaseInfo timings
            // instead of Bookmark elements.
            ImportBookmarks(dataNode, take, takeExportVersion);
            ImportVideoClips(dataNode, hwData);

            return take;
        }
        catch (Exception e)
        {
            // Any exception that escapes the section importers ends here. The error is logged with
            // the folder path, and the import yields null instead of a partial take.
            Log.Model.Error(e, $"Error importing take from [{takeDirPath}]");
            return null;
        }
    }

    #region Private Methods
    /// <summary>
    /// Turns legacy swing phase intervals into preset bookmarks. A Setup interval gives a
    /// start-of-takeaway bookmark at its start and a top-of-swing bookmark at its end, and a
    /// Backswing interval gives an impact bookmark at its end. For example, Setup 0–800 ms and
    /// Backswing 800–1100 ms give bookmarks at 0, 8,000,000 and 11,000,000 ticks. The list replaces
    /// take.Data.Bookmarks entirely.
    /// </summary>
    private static void AddBookmarksToTakeFromSwingPhases(Take take, Dictionary<string, DBTimeInterval> phases)
    {
        var bookmarks = new List<Bookmark>();
        foreach (var bookmark in phases)
        {
            // Keys that do not name a GolfSwingPhasesEnum member are skipped with a warning. This
            // TryParse overload is case-sensitive and also accepts numeric text.
            if (!Enum.TryParse(bookmark.Key, out GolfSwingPhasesEnum phase))
            {
                Log.Model.Warn($"Failed to parse SwingPhase from string [{bookmark.Key}].");
                continue;
            }

            var timeInterval = bookmark.Value;

            switch (phase)
            {
                // These phases produce no bookmark, and their intervals are ignored.
                case GolfSwingPhasesEnum.Undefined:
                case GolfSwingPhasesEnum.CalibrationPause:
                case GolfSwingPhasesEnum.SwingPause:
                case GolfSwingPhasesEnum.Impact:
                case GolfSwingPhasesEnum.Finish:
                case GolfSwingPhasesEnum.BriteTix:
                    //Not supported.
                    break;
                // IsDefault is false for every bookmark built from phases, unlike imported
                // Bookmark elements, whose flag is read from the file.
                case GolfSwingPhasesEnum.Setup:
                {
                    var startOfSetupBookmarkInfo = BookmarkPresets.Golf.GolfSwing3PointsPreset.StartOfTakeAway;

                    bookmarks.Add(new Bookmark
                    {
                        IsDefault = false,
                        Name = startOfSetupBookmarkInfo.Name,
                        TimeTicks = timeInterval.Start.Ticks,
                        TypeID = startOfSetupBookmarkInfo.TypeID
                    });

                    var topOfSwingBookmark = BookmarkPresets.Golf.GolfSwing3PointsPreset.TopOfSwing;
                    bookmarks.Add(new Bookmark()
                    {
                        Name = topOfSwingBookmark.Name,
                        IsDefault = false,
                        TimeTicks = timeInterval.End.Ticks,
                        TypeID = topOfSwingBookmark.TypeID
                    });

                    break;
                }
                // Only the end of the backswing interval is used, as the impact time. Its start
                // does not become a bookmark.
                case GolfSwingPhasesEnum.Backswing:
                {
                    var impactBookmark = BookmarkPresets.Golf.GolfSwing3PointsPreset.Impact;
                    bookmarks.Add(new Bookmark()
                    {
                        Name = impactBookmark.Name,
                        IsDefault = false,
                        TimeTicks = timeInterval.End.Ticks,
                        TypeID = impactBookmark.TypeID
                    });
                    break;
                }
                // Any other value, including an undefined number accepted by TryParse, throws.
                // ImportPhaseInfoAsBookmarks_LegacyV10 catches it, so none of the collected
                // bookmarks are stored.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Assigned after the loop, so the take's bookmarks are replaced only when every phase was
        // handled.
        take.Data.Bookmarks = new Bookmarks() { Bookmark = bookmarks };
    }

    /// <summary>
    /// Dates are stored as a DateTime tick count in text. The count is parsed as a 64-bit integer
    /// with the en-US culture and marked UTC without conversion. Non-numeric text throws
    /// FormatException, and a count outside DateTime's range throws ArgumentOutOfRangeException;
    /// both are left to the caller.
    /// </summary>
    private static DateTime ConvertDateTimeFromString(string date)
    {
        var val = Convert.ToInt64(date, CultureInfo);
        return new DateTime(val, DateTimeKind.Utc);
    }

    /// <summary>
    /// Resolves a path read from the XML and refuses it unless it lies inside dir: both sides are
    /// made absolute and the relative path between them is checked. For example, "sub/a.dat"
    /// passes, while "../a.dat" gives a relative path starting with ".." and a path on another
    /// drive root gives a rooted one; both throw TakeImporterException. Existence is not checked
    /// here.
    /// </summary>
    private static string GetFilePathInsideDirectory(DirectoryInfo dir, string relativeFilePath)
    {
        string filePath = dir.GetFilePath(relativeFilePath);
        string relative = Path.GetRelativePath(Path.GetFullPath(dir.FullName), Path.GetFullPath(filePath));
        if (relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative))
            throw new TakeImporterException("File path points outside the take folder: " + relativeFilePath);

        return filePath;
    }

    /// <summary>
    /// Only the motion plate version is filled here. The other sections of Data are attached later
    /// by the Import methods.
    /// </summary>
    private static Data CreateImportHardwareData(XmlNode dataNode)
    {
        int motionPlateVersion = GetSensorPlateVersion(dataNode);

        var hwData = new Data()
        {
            MotionPlateVersion = motionPlateVersion
        };

        return hwData;
    }

    /// <summary>
    /// Reads the grid size from the first stance sample only: rows is its number of Row children,
    /// and cols is the number of Data cells in its first row. Both stay -1 if the row list is null,
    /// and cols stays -1 if the cell list is null; the caller treats -1 as no usable grid. A first
    /// sample with no Row element makes rowNodes[0] null and throws ArgumentException.
    /// </summary>
    private static void GetRowAndColumnCount(XmlNodeList stanceSamples, out int rows, out int cols)
    {
        rows = -1;
        cols = -1;

        var rowNodes = stanceSamples[0].SelectNodes("Row");
        if (rowNodes != null)
        {
            rows = rowNodes.Count;
            var firstRow = rowNodes[0];
            if (firstRow == null)
                throw new ArgumentException("The first cell/row is null, invalid input data");

            var cell = firstRow.SelectNodes("Data");
            if (cell != null)
            {
                cols = cell.Count;
            }
        }
    }

    /// <summary>
    /// Reads MotionPlateVersion and falls back to SensorPlateVersions.FallbackVersionNumber when
    /// the element is missing, is not an integer, or is outside the supported range. The fallback
    /// is also returned for any other exception, so this step cannot fail the import.
    /// </summary>
    private static int GetSensorPlateVersion(XmlNode dataNode)
    {
        try
        {
            XmlNode? motionPlateVersionNode = dataNode.SelectSingleNode("MotionPlateVersion");
            if (motionPlateVersionNode == null)
            {
                Log.Model.Warn("No MotionPlateVersion in data node, using fallback version");
                return SensorPlateVersions.FallbackVersionNumber;
            }

            int sensorPlateVersion = Convert.ToInt32(motionPlateVersionNode.InnerText);
            // Both bounds are inclusive, so a version equal to OldestVersionNumber or
            // NewestVersionNumber is kept.
            if (sensorPlateVersion < SensorPlateVersions.OldestVersionNumber || sensorPlateVersion > SensorPlateVersions.NewestVersionNumber)
            {
                Log.Model.Error($"v12.Take had sensor plate version {sensorPlateVersion}, but this is not supported in this {ProductInformation.ProductName} version. Using fall back version.");
                return SensorPlateVersions.FallbackVersionNumber;
            }

            return sensorPlateVersion;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to import sensor plate version. Using fall back version");
            return SensorPlateVersions.FallbackVersionNumber;
        }
    }

    /// <summary>
    /// Starts from a session named "Imported" dated now, in UTC ticks, and overrides name and date
    /// only from the elements present, so a Session with just a Name keeps the current time. A
    /// malformed DateTicks throws out of this method into Import's handler, so the whole import
    /// returns null.
    /// </summary>
    private static Session GetSessionOrCreateDefault(XmlNode takeNode)
    {
        var s = takeNode.SelectSingleNode("Session");
        var session = new Session()
        {
            Name = "Imported",
            DateTicks = DateTime.UtcNow.Ticks
        };

        if (s == null)
        {
            Log.Model.Warn("No Session in take node, using empty studentSession");
            return session;
        }

        var nameNode = s.SelectSingleNode("Name");
        if (nameNode != null)
        {
            session.Name = nameNode.InnerText;
        }

        var dateTicksNode = s.SelectSingleNode("DateTicks");
        if (dateTicksNode != null)
        {
            session.DateTicks = ConvertDateTimeFromString(dateTicksNode.InnerText).Ticks;
        }

        return session;
    }


    /// <summary>
    /// Versions 10 and below carry swing phases instead of bookmarks, so those are converted and
    /// any Bookmark elements are ignored.
    /// </summary>
    private static void ImportBookmarks(XmlNode dataNode, Take take, int takeExportVersion)
    {
        if (takeExportVersion <= 10)
        {
            ImportPhaseInfoAsBookmarks_LegacyV10(dataNode, take);
            return;
        }

        // A take with no Bookmark elements still gets an empty bookmark list assigned below.
        var bookmarkNodes = dataNode.SelectNodes("Bookmarks/Bookmark");
        if (bookmarkNodes == null)
        {
            Log.Model.Debug("No bookmarks found.");
            return;
        }

        var bookmarks = new List<Bookmark>();

        // Each bookmark is parsed on its own. One with a missing or invalid TypeID, TimeTicks or
        // IsDefault is logged with its inner XML and left out, while the others are kept. Only
        // Name is optional and becomes "Unknown".
        foreach (XmlElement bookmarkNode in bookmarkNodes)
        {
            try
            {
                Guid typeID = Guid.Parse(bookmarkNode.SelectSingleNode("TypeID")?.InnerText);
                string name = bookmarkNode.SelectSingleNode("Name")?.InnerText ?? "Unknown";
                long timeTicks = long.Parse(bookmarkNode.SelectSingleNode("TimeTicks").InnerText);
                // bool.Parse accepts "True" or "False" in any letter case and with surrounding
                // spaces, but not "1" or "0".
                bool isDefault = bool.Parse(bookmarkNode.SelectSingleNode("IsDefault").InnerText);

                bookmarks.Add(new Bookmark()
                {
                    Name = name,
                    TypeID = typeID,
                    IsDefault = isDefault,
                    TimeTicks = timeTicks
                });
            }
            catch (Exception e)
            {
                // The element's content is attached to the exception data so the log shows which
                // bookmark failed.
                e.Data["InnerXml"] = bookmarkNode.InnerXml;
                Log.Model.Error(e, "Failed to parse bookmark.");
            }
        }
        take.Data.Bookmarks = new Bookmarks() { Bookmark = bookmarks };
    }
    /// <summary>
    /// Sets Club only when the Type parses through EnumUtils.TryParse and a Name element exists.
    /// Otherwise the take's existing club is left as it is.
    /// </summary>
    private static void ImportClubValue(XmlNode takeNode, Take take)
    {
        ArgumentNullException.ThrowIfNull(take);

        try
        {
            var clubNode = takeNode.SelectSingleNode("Club");
            if (clubNode == null)
                return;

            var type = EnumUtils.TryParse<ClubTypeEnum>(clubNode.SelectSingleNode("Type")?.InnerText, true);
            var name = clubNode.SelectSingleNode("Name")?.InnerText;
            if (type == null || name == null)
                return;

            take.Club = new Club()
            {
                Type = type.Value,
                Name = name
            };
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to import Club value");
        }
    }

    /// <summary>
    /// A present Comment element, even an empty one, replaces the take's comment with its text. A
    /// missing element leaves the comment unchanged.
    /// </summary>
    private static void ImportCommentValue(XmlNode takeNode, Take take)
    {
        try
        {
            var commentNode = takeNode.SelectSingleNode("Comment");
            if (commentNode == null) return;
            take.Comment = commentNode.InnerText;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Returns the take date from the Date element's tick count, or the current UTC time when the
    /// element is missing or cannot be converted. Unlike the session date, a bad value here does
    /// not fail the import.
    /// </summary>
    private static DateTime ImportDateValue(XmlNode takeNode)
    {
        try
        {
            var dateNode = takeNode.SelectSingleNode("Date");
            if (dateNode == null)
            {
                Log.Model.Warn("No Date in take node. Using DateTime.UtcNow.");
                return DateTime.UtcNow;
            }

            string date = dateNode.InnerText;
            var ret = ConvertDateTimeFromString(date);
            return ret;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to get take data value. Using DateTime.UtcNow.");
            return DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Legacy path for exporter versions up to 10, where PhaseInfo timings become bookmarks. A
    /// missing PhaseInfo leaves Bookmarks unset, and any failure is logged and leaves them unset as
    /// well.
    /// </summary>
    private static void ImportPhaseInfoAsBookmarks_LegacyV10(XmlNode dataNode, Take take)
    {
        try
        {
            var phaseInfoNode = dataNode.SelectSingleNode("PhaseInfo");
            if (phaseInfoNode == null)
                return;

            // ParsePhaseInfo returns null when a phase cannot be read or two phases share a name.
            // That case also ends in the handler below, so no bookmarks are stored.
            Dictionary<string, DBTimeInterval> phases = ParsePhaseInfo(phaseInfoNode);
            AddBookmarksToTakeFromSwingPhases(take, phases);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Maps exported star names to RatingEnum; the exported text uses the plurals "TwoStars" and
    /// "ThreeStars". Any other text, including an empty element, gives NoRating, while a missing
    /// element leaves the rating unchanged.
    /// </summary>
    private static void ImportRatingValue(XmlNode takeNode, Take take)
    {
        try
        {
            var ratingNode = takeNode.SelectSingleNode("Rating");
            if (ratingNode == null)
            {
                Log.Model.Info("No Rating in take(in xml file)");
                return;
            }

            string rating = ratingNode.InnerText;
            switch (rating)
            {
                case "OneStar":
                    take.Rating = RatingEnum.OneStar;
                    break;
                case "TwoStars":
                    take.Rating = RatingEnum.TwoStar;
                    break;
                case "ThreeStars":
                    take.Rating = RatingEnum.ThreeStar;
                    break;
                default:
                    take.Rating = RatingEnum.NoRating;
                    break;
            }
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Builds the clip list from VideoClips/Clip elements. A single clip that fails to convert
    /// discards the whole list and leaves VideoClips unset.
    /// </summary>
    private static void ImportVideoClips(XmlNode dataNode, Data hwData)
    {
        var clipsNode = dataNode.SelectSingleNode("VideoClips");
        if (clipsNode == null)
        {
            Log.Model.Warn("No launch VideoClips (video data) in take (in xml file)");
            return;
        }

        try
        {
            var clipNodes = clipsNode.SelectNodes("Clip");
            if (clipNodes == null) return;

            var clips = new List<Clip>();
            foreach (XmlNode clipNode in clipNodes)
            {
                // The value is null when the element is missing or nil. TryParse then fails, and
                // the switch's discard arm maps null to Unknown.
                string sourceTypeFromXmlAttribVal = SelectData(clipNode, "OriginalSourceType")!;

                // Current enum names are matched first, ignoring case. Only names that fail to
                // parse go through the mapping of older source names below, and anything unmatched
                // becomes Unknown.
                if (!Enum.TryParse(sourceTypeFromXmlAttribVal, ignoreCase: true, out VideoSourceTypeEnum sourceType))
                {
                    sourceType = (sourceTypeFromXmlAttribVal) switch
                    {
                        "DirectShow" => VideoSourceTypeEnum.DirectShow,
                        "GigE" or "ProsilicaGigE" => VideoSourceTypeEnum.TelnoRen,
                        "DV" => VideoSourceTypeEnum.Dv,
                        "File" => VideoSourceTypeEnum.File,
                        "PointGrey" => VideoSourceTypeEnum.PointGrey,
                        "IDSUEye" => VideoSourceTypeEnum.IDSUEye,
                        _ => VideoSourceTypeEnum.Unknown,
                    };
                }

                string? videoFilename = SelectData(clipNode, "VideoFilename");
                string? thumbnailFilename = SelectData(clipNode, "ThumbnailFilename");
                // Missing or nil Flip and Mirror become false and a missing Rotation becomes 0,
                // because the Convert methods return defaults for a null string. Present text that
                // is not a boolean or a 16-bit integer throws.
                clips.Add(new Clip()
                {
                    Name = SelectData(clipNode, "Name"),
                    Angle = SelectData(clipNode, "Angle"),
                    OriginalSourceType = sourceType,
                    Flip = Convert.ToBoolean(SelectData(clipNode, "Flip")),
                    Mirror = Convert.ToBoolean(SelectData(clipNode, "Mirror")),
                    Rotation = Convert.ToInt16(SelectData(clipNode, "Rotation")),
                    VideoFilename = videoFilename,
                    ThumbnailFilename = thumbnailFilename,
                });
            }

            // Assigned only after every clip has converted, so VideoClips is either complete or
            // unset.
            hwData.VideoClips = new VideoClips()
            {
                Clip = clips
            };
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Converts inline force plate channels into muxed samples. Each channel's DataInfo entries
    /// become timed forces; a channel whose unit mentions Seconds is treated as a time channel and
    /// skipped. The remaining channels are enqueued in kilograms-force under their Id and muxed
    /// into RawForceSample frames. A failure is logged and gives ForceData with no samples, because
    /// frames are added only after muxing completes.
    /// </summary>
    private static ForceData ParseForcePlateData(XmlNode forcePlateNode)
    {
        var spatialInformation = Angle.FromDegrees(0);
        var forceSamples = new List<RawForceSample>();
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
                        // Channel ids come from the XML and are the keys the muxer is given. A
                        // channel without an Id element is skipped entirely.
                        int channelId = int.Parse(idNode.InnerText, CultureInfo);

                        bool isTimeChannel = false;
                        var samples = new List<TimeSample<Force>>();
                        var dataInfoNodes = channelNode.SelectNodes("DataInfo");
                        if (dataInfoNodes != null)
                        {
                            foreach (XmlNode dataInfoNode in dataInfoNodes)
                            {
                                var timeNode = dataInfoNode.SelectSingleNode("Time");
                                var unitNode = dataInfoNode.SelectSingleNode("Unit");
                                var valueNode = dataInfoNode.SelectSingleNode("Value");

                                // Entries lacking a Time, Unit or Value element are skipped
                                // without a log entry.
                                if (unitNode != null && valueNode != null && timeNode != null)
                                {
                                    // The value is parsed before the unit is checked, so a
                                    // non-numeric value throws even on a time-channel entry.
                                    var val = double.Parse(valueNode.InnerText, CultureInfo);
                                    var unitText = unitNode.InnerText;
                                    // The first entry whose unit contains "Seconds"
                                    // (case-sensitive) marks the whole channel as a time channel,
                                    // stops reading it and drops the samples gathered so far.
                                    if (unitText.Contains("Seconds"))
                                    {
                                        isTimeChannel = true;
                                        break;
                                    }

                                    // For example, "Kg" or "KILOGRAM" becomes "kgf", so a value of
                                    // 12.5 is read as 12.5 kilograms-force. Other texts such as
                                    // "N" go to the parser unchanged.
                                    if (KilogramUnitText.Contains(unitText.ToLowerInvariant()))
                                    {
                                        unitText = "kgf";
                                    }

                                    var unit = UnitsNet.UnitsNetSetup.Default.UnitParser.Parse<ForceUnit>(unitText, CultureInfo);
                                    var force = Force.From(val, unit);
                                    // Time text must be a whole number of milliseconds; a
                                    // fractional value such as "12.5" throws here.
                                    var time = TimeSpan.FromMilliseconds(Convert.ToInt64(timeNode.InnerText, CultureInfo));

                                    var sample = new TimeSample<Force>(time, force);
                                    samples.Add(sample);
                                }
                            }
                        }

                        if (isTimeChannel)
                            continue;

                        // Every value is converted to kilograms-force as a float before muxing;
                        // for example 98.0665 N becomes about 10 kgf.
                        IEnumerable<TimeSample<float>> kgSamples = samples.Select(d => new TimeSample<float>(d.Time, (float)d.Data.KilogramsForce));
                        muxer.EnqueueChannelSamples(channelId, kgSamples);
                    }
                }

                // Each muxed frame keeps its channel indices and values in matching order and
                // takes its time from the frame's first entry.
                var muxedSamples = muxer.Mux().Select(s => new RawForceSample(
                    s.ChannelIndices.ToArray(),
                    s.ChannelSamples.Select(v => v.Data).ToArray(),
                    s.FirstOrDefault().Value.Time));
                forceSamples.AddRange(muxedSamples);
            }
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }

        // The data version, device type and zero angle are the same fixed values for every import,
        // whatever the XML contained.
        var forceData = new ForceData(ForcePlateDataVersion.V1, ForcePlateDeviceType.Amti, spatialInformation, forceSamples);

        return forceData;
    }

    /// <summary>
    /// Reads each Phase element's Name, Start and End into a dictionary keyed by name, with Start
    /// and End as milliseconds that may have fractions, in en-US format. A missing field, a
    /// malformed number or a repeated name returns null, logged only at debug level. For example,
    /// two phases named Setup give null rather than either interval.
    /// </summary>
    private static Dictionary<string, DBTimeInterval>? ParsePhaseInfo(XmlNode phaseInfoNode)
    {
        var dict = new Dictionary<string, DBTimeInterval>();
        try
        {
            var phaseNodes = phaseInfoNode.SelectNodes("Phase");
            if (phaseNodes != null)
            {
                foreach (XmlNode phase in phaseNodes)
                {
                    var start = TimeSpan.FromMilliseconds(double.Parse(SelectData(phase, "Start")!, CultureInfo));
                    var end = TimeSpan.FromMilliseconds(double.Parse(SelectData(phase, "End")!, CultureInfo));
                    var timeInterval = new DBTimeInterval(start, end);
                    dict.Add(SelectData(phase, "Name")!, timeInterval);
                }
            }
        }
        catch (Exception e)
        {
            Log.Model.Debug(e, "Failed");
            return null;
        }

        return dict;
    }

    /// <summary>
    /// Builds pressure samples from inline StanceSample elements. Returns null when the plate
    /// version has no pressure pad, when there are no stance samples, or when the first sample
    /// gives no usable grid. Each sample is read into a grid sized from the first sample and takes
    /// its cell spacing from its own CellSpacing or the layout default. A sample is kept only if it
    /// has a TimeStamp, and a failure inside the loop still returns the samples read before it.
    /// </summary>
    private static PressureData? ParsePressurePadData(XmlNode pressurePadDataNode, int motionPlateVersion)
    {
        PressurePadVersion? hardwareVersion = SensorPlateVersions.GetFromVersionNumber(motionPlateVersion).PressurePad;
        if (hardwareVersion == null) return null;

        // The layout is used only for its default cell spacing.
        IPressurePadLayout layout = PressurePadLayoutFactory.Create(hardwareVersion, null);

        var stanceSamples = pressurePadDataNode.SelectNodes("StanceSample");
        // A null or empty selection both mean there is no pressure data.
        if (stanceSamples is not { Count: > 0 }) return null;

        var stancePressureSamples = new List<PressureSample>();

        // This call is outside the try block below, so its exception for a first sample without
        // rows reaches ImportPressureData's handler.
        GetRowAndColumnCount(stanceSamples, out int rows, out int cols);
        if (rows == -1 || cols == -1)
        {
            return null;
        }

        try
        {
            foreach (XmlNode stanceSamplenode in stanceSamples)
            {
                var rowNodes = stanceSamplenode.SelectNodes("Row");
                if (rowNodes == null) return null;

                // Each sample gets a fresh array of the first sample's size. Cells missing from a
                // shorter row stay 0. A sample with more rows or cells than the first throws
                // IndexOutOfRangeException, which ends the loop through the handler below.
                var sampleValues = new int[rows, cols];

                int row = 0;
                foreach (var node in rowNodes)
                {
                    var cellNodes = ((XmlNode)node).SelectNodes("Data");
                    int col = 0;

                    if (cellNodes != null)
                    {
                        foreach (XmlNode cellNode in cellNodes)
                        {
                            // Cell values must be whole numbers, and Convert.ToInt32 parses them
                            // with the current culture.
                            sampleValues[row, col] = Convert.ToInt32(cellNode.InnerText);
                            col++;
                        }
                    }

                    row++;
                }

                // Default spacing from the pad layout, replaced for this sample only when the
                // sample carries its own X and Y.
                var cellSize = layout.CellSpacing;
                try
                {
                    //Get the spacing from the measurement file instead of the hard code one above
                    var cellSizeNode = stanceSamplenode.SelectSingleNode("CellSpacing");
                    if (cellSizeNode != null)
                    {
                        var xText = cellSizeNode.SelectSingleNode("X")?.InnerText;
                        var yText = cellSizeNode.SelectSingleNode("Y")?.InnerText;
                        // Commas are turned into dots so values written with either decimal
                        // separator parse under en-US. For example, "0,0084" becomes 0.0084, read
                        // as metres.
                        xText = xText?.Replace(',', '.');
                        yText = yText?.Replace(',', '.');
                        if (xText != null && yText != null)
                        {
                            double x = double.Parse(xText, CultureInfo);
                            double y = double.Parse(yText, CultureInfo);
                            cellSize = Length2d.FromMeters(x, y);
                        }
                    }
                }
                catch
                {
                    //No-op
                }

                // Samples without a TimeStamp are dropped, even though their grid and spacing were
                // already read.
                var timeStampText = stanceSamplenode.SelectSingleNode("TimeStamp")?.InnerText;
                if (timeStampText != null)
                {
                    // Only the first comma is removed, so "1,234" becomes 1234 milliseconds.
                    if (timeStampText.Contains(','))
                    {
                        int index = timeStampText.IndexOf(',');
                        timeStampText = timeStampText.Remove(index, 1);
                    }

                    var timeStamp = TimeSpan.FromMilliseconds(Convert.ToInt32(timeStampText));
                    var pressureData = new PressureSample(sampleValues, cellSize, null, 1, timeStamp);
                    stancePressureSamples.Add(pressureData);
                }
            }
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }

        // Wraps every kept sample, possibly none. ImportPressureData then adds a default filter
        // configuration if this data has none.
        var consolidatedPressureData = new PressureData(stancePressureSamples);
        return consolidatedPressureData;
    }

    /// <summary>
    /// Reads the student fields from StudentData. A missing element, or a missing Firstname or
    /// Lastname (whose Trim then throws), gives a student named Default Default with the other
    /// fields unset. The remaining fields are null when missing or nil, and Links is true only for
    /// the exact text "True".
    /// </summary>
    private static StudentData ParseStudentData(XmlNode takeNode)
    {
        var studentDataNode = takeNode.SelectSingleNode("StudentData");
        if (studentDataNode == null)
        {
            Log.Model.Warn("No StudentData in take node.");
            return new StudentData() { Firstname = "Default", Lastname = "Default" };
        }

        try
        {
            string firstName = SelectData(studentDataNode, "Firstname")!.Trim(); 
            string lastname = SelectData(studentDataNode, "Lastname")!.Trim(); 
            string birthyear = SelectData(studentDataNode, "BirthYear")!;
            string address = SelectData(studentDataNode, "Address")!;
            string email = SelectData(studentDataNode, "Email")!;
            string phone = SelectData(studentDataNode, "Phone")!;
            string handicap = SelectData(studentDataNode, "Handicap")!;
            string info = SelectData(studentDataNode, "Info")!;
            bool links = string.Equals(SelectData(studentDataNode, "Links"), "True");

            var student = new StudentData()
            {
                Firstname = firstName,
                Lastname = lastname,
                BirthYear = birthyear,
                Phone = phone,
                Email = email,
                Links = links,
                Address = address,
                Handicap = handicap,
                Info = info
            };

            return student;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed (using Default student)");
            return new StudentData() { Firstname = "Default", Lastname = "Default" };
        }
    }

    /// <summary>
    /// Reads a required attribute as a double in en-US format. A missing attribute throws
    /// TakeImporterException with the attribute and node names attached, and malformed text throws
    /// FormatException, so one bad point makes the trajectory parsers return null.
    /// </summary>
    private static double ReadAttributeDouble(XmlNode node, string attributeName)
    {
        ArgumentNullException.ThrowIfNull(node);

        var asString = node.Attributes?[attributeName]?.Value;
        if (asString == null)
        {
            throw new TakeImporterException("Unable to parse XmlNode value.")
                .AddData(attributeName)
                .AddData(node.Name);
        }

        return double.Parse(asString, CultureInfo);
    }

    /// <summary>
    /// Returns the text of the first node matching path, or null when there is none or when it
    /// carries xsi:nil="true". The attribute is looked up by its qualified name, so it must use the
    /// xsi prefix. An empty element returns an empty string, not null.
    /// </summary>
    private static string? SelectData(XmlNode parent, string path)
    {
        var node = parent.SelectSingleNode(path);
        if (node != null)
        {
            var isNil = node.Attributes?.GetNamedItem("xsi:nil")?.Value == "true";
            return isNil ? null : node.InnerText;
        }

        return null;
    }

    /// <summary>
    /// Fills in the plate version's default pressure filter when the data has none. Data that
    /// already has a filter, or a plate version without a pressure pad, is returned as given. The
    /// with-expression returns a modified copy and leaves the input record unchanged.
    /// </summary>
    private static PressureData? SetDefaultPressureFilterSettingsIfMissing(PressureData? pressureData, ISensorPlateVersion sensorPlateVersion)
    {
        if (pressureData == null)
            return null;

        if (sensorPlateVersion.PressurePad == null)
            return pressureData;

        //If filter settings exists, nothing to do
        if (pressureData.FilterConfig != PressureFilterConfig.None)
            return pressureData;

        //When parsing a custom filter setting with a low CutOffFrequency ~ 5, the pressure data is completely filtered out causing 0 pressure values, no matter what pressure data MotionPlateVersion we are using to filter with.
        Log.Model.Info("Pressure pad filter settings missing, setting default.");

        var defaultFilterSettings = sensorPlateVersion.PressurePad.DefaultFilterConfig;
        Log.Model.Info($"Setting filter settings: v12.Take MP={sensorPlateVersion.Version} filter={defaultFilterSettings}).");

        return pressureData with { FilterConfig = defaultFilterSettings };
    }

    /// <summary>
    /// Before exporter version 9, ball trajectory points are stored inline in the XML. From version
    /// 9 on, they are in a file named by BallTrajectoryFilePath, which must resolve inside the take
    /// folder and is loaded through the files service. A missing path element yields null. Any
    /// exception, including a path outside the folder, is logged and yields null, so the launch
    /// data still imports.
    /// </summary>
    private static IReadOnlyList<BallTrajectoryPoint>? TryGetBallTrajectory(int takeExportVersion, XmlNode launchMonitorDataNode, ITakeDataFilesService takeDataFilesService, DirectoryInfo dirWithFilesExtracted)
    {
        ArgumentNullException.ThrowIfNull(launchMonitorDataNode);
        ArgumentNullException.ThrowIfNull(takeDataFilesService);
        ArgumentNullException.ThrowIfNull(dirWithFilesExtracted);

        try
        {
            if (takeExportVersion < 9)
            {
                return TryParseBallTrajectoryFromXml(launchMonitorDataNode);
            }

            string? ballFileName = TryReadChildAsString(launchMonitorDataNode, "BallTrajectoryFilePath");
            if (ballFileName == null)
                return null;

            string filePath = GetFilePathInsideDirectory(dirWithFilesExtracted, ballFileName);
            var ballTrajectoryData = takeDataFilesService.TryGetBallTrajectory(filePath);

            return ballTrajectoryData;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Unable to parse trajectory data");
            return null;
        }
    }

    /// <summary>
    /// Uses the same version split and error handling as TryGetBallTrajectory, but reads the
    /// ClubTrajectoryData element or the ClubTrajectoryFilePath file.
    /// </summary>
    private static IReadOnlyList<ClubTrajectoryPoint>? TryGetClubTrajectory(int takeExportVersion, XmlNode launchMonitorDataNode, ITakeDataFilesService takeDataFilesService, DirectoryInfo dirWithFilesExtracted)
    {
        ArgumentNullException.ThrowIfNull(launchMonitorDataNode);
        ArgumentNullException.ThrowIfNull(takeDataFilesService);
        ArgumentNullException.ThrowIfNull(dirWithFilesExtracted);

        try
        {
            if (takeExportVersion < 9)
            {
                return TryParseClubTrajectoryFromXml(launchMonitorDataNode);
            }

            string? clubFileName = TryReadChildAsString(launchMonitorDataNode, "ClubTrajectoryFilePath");
            if (clubFileName == null)
                return null;

            string clubPath = GetFilePathInsideDirectory(dirWithFilesExtracted, clubFileName);
            return takeDataFilesService.TryGetClubTrajectory(clubPath);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Unable to parse trajectory data");
            return null;
        }
    }

    /// <summary>
    /// Reads TrajectoryData/Point elements carrying X, Y, Z and Time attributes. Returns null when
    /// TrajectoryData is missing or any point has a missing or malformed attribute, so the result
    /// holds every point or none. ParseLaunchMonitorData also calls this to take the last point's
    /// Time.
    /// </summary>
    private static List<BallTrajectoryPoint>? TryParseBallTrajectoryFromXml(XmlNode launchMonitorDataNode)
    {
        ArgumentNullException.ThrowIfNull(launchMonitorDataNode);

        var pointNodes = launchMonitorDataNode.SelectSingleNode("TrajectoryData")?.SelectNodes("Point");
        if (pointNodes == null)
            return null;

        try
        {
            var points = new List<BallTrajectoryPoint>();
            foreach (XmlNode pointNode in pointNodes)
            {
                double x = ReadAttributeDouble(pointNode, "X");
                double y = ReadAttributeDouble(pointNode, "Y");
                double z = ReadAttributeDouble(pointNode, "Z");
                double time = ReadAttributeDouble(pointNode, "Time");

                var point = new BallTrajectoryPoint()
                {
                    X = x,
                    Y = y,
                    Z = z,
                    Time = time,
                };

                points.Add(point);
            }

            return points;
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to parse ball trajectory.");
            return null;
        }
    }

    /// <summary>
    /// Club points add Speed and Offset attributes to X, Y, Z and Time. As with the ball version,
    /// one bad point makes the whole result null.
    /// </summary>
    private static List<ClubTrajectoryPoint>? TryParseClubTrajectoryFromXml(XmlNode launchMonitorDataNode)
    {
        ArgumentNullException.ThrowIfNull(launchMonitorDataNode);

        var pointNodes = launchMonitorDataNode.SelectSingleNode("ClubTrajectoryData")?.SelectNodes("Point");
        if (pointNodes == null)
            return null;

        try
        {
            var points = new List<ClubTrajectoryPoint>();
            foreach (XmlNode pointNode in pointNodes)
            {
                double x = ReadAttributeDouble(pointNode, "X");
                double y = ReadAttributeDouble(pointNode, "Y");
                double z = ReadAttributeDouble(pointNode, "Z");
                double speed = ReadAttributeDouble(pointNode, "Speed");
                double offset = ReadAttributeDouble(pointNode, "Offset");
                double time = ReadAttributeDouble(pointNode, "Time");

                var point = new ClubTrajectoryPoint()
                {
                    X = x,
                    Y = y,
                    Z = z,
                    Time = time,
                    Offset = offset,
                    Speed = speed
                };

                points.Add(point);
            }

            return points;
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to parse club trajectory data.");
            return null;
        }
    }

    /// <summary>
    /// Returns the child's text, or null only when no child matches. Unlike SelectData it ignores
    /// xsi:nil, so a nil element gives its text rather than null.
    /// </summary>
    private static string? TryReadChildAsString(XmlNode parent, string childXpath)
    {
        ArgumentNullException.ThrowIfNull(parent);
        ArgumentNullException.ThrowIfNull(childXpath);

        var child = parent.SelectSingleNode(childXpath);
        string? val = child?.InnerText;
        return val;
    }

    /// <summary>
    /// Parses the node's text with the en-US culture and NumberStyles.Integer, which allows
    /// surrounding whitespace and a leading sign but no separators or decimals. A null node or
    /// unparseable text returns fallbackValue; for example " 12 " gives 12, while "12.0" gives the
    /// fallback.
    /// </summary>
    private static int ValueAsIntWithFallback(XmlNode? node, int fallbackValue)
    {
        if (node == null)
            return fallbackValue;

        if (!int.TryParse(node.InnerText, NumberStyles.Integer, CultureInfo, out int value))
            return fallbackValue;

        return value;
    }
    #endregion Private Methods

    /// <summary>
    /// Sets an empty ForcePlateData first, so a missing element, a missing file or any failure
    /// leaves an empty section rather than null. When ForcePlateDataPath is present, the file must
    /// exist inside the take folder, and a .dat file is migrated to .pbuf. Otherwise inline samples
    /// are parsed and written to a new file named from the student and take date. Either way only
    /// the file name, without any subfolder, is stored.
    /// </summary>
    private void ImportForcePlateData(XmlNode dataNode, Data hwData, string studentFullName, DateTime takeDateTime, DirectoryInfo dirWithFiles)
    {
        ArgumentNullException.ThrowIfNull(studentFullName);

        hwData.ForcePlateData = new ForcePlateData();
        try
        {
            var forcePlateNode = dataNode.SelectSingleNode("ForcePlateData");
            if (forcePlateNode == null)
            {
                Log.Model.Warn("No ForcePlateData in data node");
                return;
            }

            var pathNode = forcePlateNode.SelectSingleNode("ForcePlateDataPath");
            if (pathNode != null)
            {
                //The force plate samples were save to a file during .sct file export, the path to the file is simply stored in the .sct file/dto.

                string oldRelativeFilePath = pathNode.InnerText;
                string absoluteFilePath = GetFilePathInsideDirectory(dirWithFiles, oldRelativeFilePath);

                if (!File.Exists(absoluteFilePath))
                {
                    Log.Model.Warn("File not found: " + absoluteFilePath);
                    return;
                }

                // The extension check is an exact, case-sensitive comparison, so only a lower-case
                // ".dat" is migrated; other files are referenced as they are.
                if (Path.GetExtension(oldRelativeFilePath) == ".dat")
                {
                    absoluteFilePath = MigrateForceDatFileToPbuf(absoluteFilePath);
                }

                hwData.ForcePlateData = new ForcePlateData()
                {
                    ForcePlateDataPath = Path.GetFileName(absoluteFilePath)
                };
            }
            else
            {
                //The force plate samples were save as node data in the .sct file, create a file from the xml node data and save it.
                var forceData = ParseForcePlateData(forcePlateNode);
                // The file name is built from a newly constructed identifier, the student name and
                // the take date, and the file is written directly into the take folder.
                string fileName = FileStorageService.GetForceDataFileName(new ForcePlateIdentifier(), studentFullName, takeDateTime);
                FileInfo forceDataFileInfo = dirWithFiles.GetFileInfo(fileName);
                _filesService.SaveForcePlateDataToFile(forceData, forceDataFileInfo);
                hwData.ForcePlateData = new ForcePlateData()
                {
                    ForcePlateDataPath = forceDataFileInfo.Name
                };
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to get forceplate data");
        }
    }

    /// <summary>
    /// Converts a pressure .dat file to a .pbuf file beside it, deletes the .dat and returns the
    /// new path. A failed delete only logs a warning and both files remain. Load or save failures
    /// propagate to ImportPressureData's handler.
    /// </summary>
    private static string MigratePressureDatFileToPbuf(string filePath)
    {
        PressureData? pressureData = PressureDataSerializer.LoadFromDatFile(filePath);
        string pbufFilePath = filePath.ChangeExtension(".pbuf");
        PressureDataSerializer.SaveDataToDisk(pressureData, pbufFilePath);

        try
        {
            //Delete the old .dat file to avoid duplicate files in storage.
            File.Delete(filePath);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to delete .dat file: " + filePath);
        }

        return pbufFilePath;
    }

    /// <summary>
    /// Does the same conversion for force plate data, through a serializer that is disposed when
    /// the method returns.
    /// </summary>
    private static string MigrateForceDatFileToPbuf(string filePath)
    {
        using var serializer = new ForcePlateDataSerializer();
        var forceData = serializer.LoadFromDatFile(filePath);
        string pbufFilePath = filePath.ChangeExtension(".pbuf");

        //Always use the latest version when saving the freshly-migrated data. 
        serializer.SaveDataToDisk(forceData, pbufFilePath);

        try
        {
            //Delete the old .dat file to avoid duplicate files in storage.
            File.Delete(filePath);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Failed to delete .dat file: " + filePath);
        }

        return pbufFilePath;
    }

    /// <summary>
    /// Parses the launch monitor values, then fetches the ball and club trajectories and writes any
    /// points found to new files in the take folder, storing only their file names on the launch
    /// data. The data is attached to Data only at the end, so an exception reaching this method,
    /// such as a failed save, leaves LaunchMonitordata unset. A missing trajectory just leaves its
    /// path empty.
    /// </summary>
    private void ImportLaunchMonitorData(XmlNode dataNode, Data hwData, int takeExportVersion, ITakeDataFilesService takeDataFilesService, DirectoryInfo dirWithFiles, string studentFullName, DateTime takeDateTime)
    {
        try
        {
            // The element name is matched case-sensitively and is spelled LaunchMonitordata, with
            // a lower-case d.
            var launchMonitorDataNode = dataNode.SelectSingleNode("LaunchMonitordata");
            if (launchMonitorDataNode == null)
            {
                Log.Model.Info("No LaunchMonitordata in data node");
                return;
            }

            var launchData = ParseLaunchMonitorData(launchMonitorDataNode, takeExportVersion);
            var ballTrajectoryPoints = TryGetBallTrajectory(takeExportVersion, launchMonitorDataNode, takeDataFilesService, dirWithFiles);
            if (ballTrajectoryPoints != null)
            {
                string savedFilePath = takeDataFilesService.SaveBallTrajectoryToFile(dirWithFiles, studentFullName, takeDateTime, ballTrajectoryPoints);
                // Path.GetFileName drops the folder part, so the stored path is only a file name
                // resolved against the take folder.
                launchData.BallTrajectoryFilePath = Path.GetFileName(savedFilePath);
            }

            var clubTrajectoryPoints = TryGetClubTrajectory(takeExportVersion, launchMonitorDataNode, takeDataFilesService, dirWithFiles);
            if (clubTrajectoryPoints != null)
            {
                string savedFilePath = takeDataFilesService.SaveClubTrajectoryToFile(dirWithFiles, studentFullName, takeDateTime, clubTrajectoryPoints);
                launchData.ClubTrajectoryFilePath = Path.GetFileName(savedFilePath);
            }

            hwData.LaunchMonitordata = launchData;
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to get launch monitor data");
        }
    }

    /// <summary>
    /// Sets OnlineID from an integer OnlineID element. Text that is not an integer is logged and
    /// leaves the value unchanged.
    /// </summary>
    private static void ImportOnlineIDValue(XmlNode takeNode, Take take)
    {
        try
        {
            var onlineIDNode = takeNode.SelectSingleNode("OnlineID");
            if (onlineIDNode != null && onlineIDNode.InnerText != null)
            {
                take.OnlineID = int.Parse(onlineIDNode.InnerText);
            }
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Mirrors ImportForcePlateData for pressure. An empty StanceData is set first, and a
    /// StanceDataFilePath file is used, migrated from .dat if needed, when present. Otherwise
    /// inline samples are parsed, given a default filter if they lack one, and written to a new
    /// file in the take folder.
    /// </summary>
    private void ImportPressureData(XmlNode dataNode, Data hwData, string studentFullName, DateTime takeDateTime, DirectoryInfo dirWithFiles)
    {
        ArgumentNullException.ThrowIfNull(studentFullName);

        hwData.StanceData = new StanceData();
        try
        {
            var pressurePadDataNode = dataNode.SelectSingleNode("StanceData");
            if (pressurePadDataNode == null)
            {
                Log.Model.Warn("No StanceData(pressure data) in data node");
                return;
            }

            var pathNode = pressurePadDataNode.SelectSingleNode("StanceDataFilePath");
            if (pathNode != null)
            {
                //The pressure samples were save to a file during .sct file export, the path to the file is simply stored in the .sct file/dto.

                string oldRelativeFilePath = pathNode.InnerText;
                string absoluteFilePath = GetFilePathInsideDirectory(dirWithFiles, oldRelativeFilePath);

                if (!File.Exists(absoluteFilePath))
                {
                    Log.Model.Warn("File not found: " + absoluteFilePath);
                    return;
                }

                if (Path.GetExtension(oldRelativeFilePath) == ".dat")
                {
                    absoluteFilePath = MigratePressureDatFileToPbuf(absoluteFilePath);
                }

                hwData.StanceData = new StanceData()
                {
                    StanceDataFilePath = Path.GetFileName(absoluteFilePath)
                };
            }
            else
            {
                //The pressure samples were saved as node data in the .sct file, create a file from the xml node data and save it.
                var pressureData = ParsePressurePadData(pressurePadDataNode, hwData.MotionPlateVersion);
                // Null here means the plate version (the MotionPlateVersion set earlier by
                // CreateImportHardwareData) has no pressure pad, or the samples gave no usable
                // grid; StanceData then stays empty.
                if (pressureData == null)
                    return;

                // The same plate version that chose the layout in ParsePressurePadData supplies
                // the default filter.
                var sensorPlateVersion = SensorPlateVersions.GetFromVersionNumber(hwData.MotionPlateVersion);

                pressureData = SetDefaultPressureFilterSettingsIfMissing(pressureData, sensorPlateVersion);

                string fileName = FileStorageService.GetPressureDataFileName(new PressurePadIdentifier(), studentFullName, takeDateTime);
                FileInfo pressureFileInfo = dirWithFiles.GetFileInfo(fileName);
                _filesService.SavePressureDataToFile(pressureData, pressureFileInfo);
                hwData.StanceData = new StanceData()
                {
                    StanceDataFilePath = pressureFileInfo.Name
                };
            }
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to import StanceData(pressure data)");
        }
    }

    /// <summary>
    /// A missing SportID means Golf, and any text that does not parse as SportEnum gives Unknown.
    /// This TryParse overload is case-sensitive and also accepts numeric text.
    /// </summary>
    private void ImportSportValue(XmlNode takeNode, Take take)
    {
        try
        {
            var sportIDNode = takeNode.SelectSingleNode("SportID");
            if (sportIDNode == null)
            {
                take.SportID = SportEnum.Golf;
                return;
            }

            if (!Enum.TryParse(sportIDNode.InnerText, out SportEnum sport))
            {
                sport = SportEnum.Unknown;
            }

            take.SportID = sport;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed");
        }
    }

    /// <summary>
    /// Builds launch monitor data in two guarded parts: the device type with its own fallback, then
    /// the landing and launch values. Landing values go through Convert, so a missing child gives 0
    /// or false. A missing LandingFlatImpact, LandingLastMeasured, LandingTotal or LaunchData
    /// element makes SelectData fail on the null node, and the handler leaves that section and the
    /// ones after it unset.
    /// </summary>
    private LaunchMonitordata ParseLaunchMonitorData(XmlNode launchMonitorDataNode, int takeExportVersion)
    {
        var launchData = new LaunchMonitordata();
        var launchMonitorDeviceTypeNode = launchMonitorDataNode.SelectSingleNode("LaunchMonitorType");
        if (launchMonitorDeviceTypeNode != null)
        {
            try
            {
                // Old takes wrote "ForeSight", which the enum cannot parse, so it is mapped to
                // Foresight_HDR by hand. Any other unparseable name falls back to XMLTelnoRen.
                if (launchMonitorDeviceTypeNode.InnerText == "ForeSight")
                {
                    launchData.LaunchMonitorType = LaunchMonitorTypeEnum.Foresight_HDR;
                }
                else
                {
                    launchData.LaunchMonitorType = Enum.Parse<LaunchMonitorTypeEnum>(launchMonitorDeviceTypeNode.InnerText);
                }
            }
            catch (Exception)
            {
                Log.Model.Error("Failed to parse parse launch monitor device type: " + launchMonitorDeviceTypeNode.InnerText);
                launchData.LaunchMonitorType = LaunchMonitorTypeEnum.XMLTelnoRen;
            }
        }
        else
        {
            Log.Model.Info("No LaunchMonitorType in take, have to default to Trackman to support old takes");
            // A missing type element is treated as this fixed default, not as an error.
            launchData.LaunchMonitorType = LaunchMonitorTypeEnum.Trackman;
        }

        try
        {
            // For example, a LandingFlatImpact with only Carry "210.5" gives Carry 210.5, 0 for
            // every other number, and Valid false.
            var landingFlatImpactNode = launchMonitorDataNode.SelectSingleNode("LandingFlatImpact");
            launchData.LandingFlatImpact = new LandingFlatImpact()
            {
                Carry = Convert.ToDouble(SelectData(landingFlatImpactNode, "Carry"), CultureInfo),
                HorizontalAngle = Convert.ToDouble(SelectData(landingFlatImpactNode, "HorizontalAngle"), CultureInfo),
                Side = Convert.ToDouble(SelectData(landingFlatImpactNode, "Side"), CultureInfo),
                Speed = Convert.ToDouble(SelectData(landingFlatImpactNode, "Speed"), CultureInfo),
                Time = Convert.ToDouble(SelectData(landingFlatImpactNode, "Time"), CultureInfo),
                Valid = Convert.ToBoolean(SelectData(landingFlatImpactNode, "Valid"), CultureInfo),
                VerticalAngle = Convert.ToDouble(SelectData(landingFlatImpactNode, "VerticalAngle"), CultureInfo)
            };

            var landingLastMeasuredNode = launchMonitorDataNode.SelectSingleNode("LandingLastMeasured");
            launchData.LandingLastMeasured = new LandingLastMeasured()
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
            launchData.LandingTotal = new LandingTotal()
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
            // For this device type and exporter versions up to 5 only, LandingTotal.Time is
            // replaced by the Time of the last inline trajectory point; for example, a last point
            // with Time 6.2 gives 6.2. With no points, or a failed point parse, the parsed value
            // stays.
            if (launchData.LaunchMonitorType == LaunchMonitorTypeEnum.TrackmanV4Service && takeExportVersion <= 5) //For exports before version 5, the Time value was not set properly.
            {
                var ballTrajectoryPoints = TryParseBallTrajectoryFromXml(launchMonitorDataNode);
                if (ballTrajectoryPoints != null && ballTrajectoryPoints.Any())
                {
                    launchData.LandingTotal.Time = ballTrajectoryPoints[ballTrajectoryPoints.Count - 1].Time;
                }
            }

            // Each value is nullable and converted by GetValueOrNull with the en-US culture. A
            // failure here leaves LaunchData unset but keeps the landing values already parsed.
            launchData.LaunchData = new LaunchData()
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
                ImpactElevation = SelectData(launchDataNode, "ImpactElevation").GetValueOrNull<double>(CultureInfo)
            };
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to load launch monitor data from XML file");
        }

        // Returned even after a failure, holding whatever was parsed before it.
        return launchData;
    }
}
