/*
 * Rebuilds takes from files on disk: either a bare video copied into the student's session folder
 * with a generated thumbnail, or a zipped backup unpacked to a temporary folder and read from its
 * data.xml. For a backup, separate parsers read the session and student, force plate channels,
 * stance pressure samples and launch monitor figures, and the last three are combined into one
 * HardwareData for the Take. Video clips are parsed last because they are moved out of the
 * temporary folder, which is deleted afterwards. Several parsers log and return partial or default
 * objects instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using Ionic.Zip;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Installation;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB.Entities.ForcePlate;
using TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor;
using TelnoRen.Model.Persistence.DB.Entities.Tactilus;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Present.Dialogs;
using TelnoRen.Video.DirectShow.Misc;
using DBStrokeData = TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor.DBStrokeData;

namespace TelnoRen.Model.Export
{
	public static class TakeImporter
	{
		/// <summary>
		/// Builds a take holding one video clip and no sensor data, pointing the clip at a copy of
		/// the file in the session folder.
		/// </summary>
		public static ITake ImportTakeWithoutHardwareData(string filePath, TakeTypeEnum takeType, Student student, Session session)
		{
			// A fresh session is created when none is given, so the student always has a session
			// to attach to.
			if (session == null)
			{
				session = new Session();
			}
			session.Student = student;
			HardwareData data = new HardwareData(null, null, null);
			var video = new VideoClip();
			data.Video.Add(video);
			Take take = new Take(data)
			{
				Session = session
			};
			// With no student, files go to the shared import path instead of a per-student session
			// folder.
			string studentSessionSaveFolder = (take.Session != null && take.Session.Student != null) ? FileStorage.GetStudentSessionFolder(take.Session.Student, take.Session) : ApplicationPaths.ImportPath;
			FileInfo fi = new FileInfo(filePath);
			video.Name = fi.Name;
			video.Filepath = Path.Combine(studentSessionSaveFolder, fi.Name);
			if (File.Exists(filePath))
			{
				// check to see if file is currently in use
				// stop from overwriting if currently opened
				try
				{
					// Opening with write access and FileShare.None fails if any other handle has
					// the file open, so the copy below only runs when the source is free.
					var stream = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.None);

					stream.Close();
					// File.Copy does not overwrite, so an existing destination raises IOException,
					// which the empty catch swallows; video.Filepath then refers to the file
					// already in the folder.
					File.Copy(filePath, video.Filepath);
				}
				catch (UnauthorizedAccessException)
				{
					Log.Debug("File already existed and was already opened by another application. Can't overwrite it.");
				}
				catch (IOException)
				{
				}
			}
			else
			{
				File.Copy(filePath, video.Filepath);
			}
			// The thumbnail is made from the destination path, whether or not the copy just ran.
			video.Thumbnail = VideoHelpers.GenerateBitmap(video.Filepath);
			take.TakeType = takeType;
			return take;
		}

		/// <summary>
		/// Fixed culture, so decimal points in the XML parse the same way on every machine locale.
		/// </summary>
		private static readonly CultureInfo _cultureInfo = new CultureInfo("en-US");

		/// <summary>
		/// Unpacks a zipped take backup, reads data.xml from it and returns the rebuilt Take, or
		/// null when the archive cannot be read.
		/// </summary>
		public static Take ImportTakeV1(string filePath)
		{
			System.Random random = new System.Random();
			// Random suffix from 100 to 9999, e.g. the system temp path plus "SwingC4821"; any
			// leftover folder with that name is deleted before extracting.
			string tempFolder = Path.GetTempPath() + "SwingC" + random.Next(100, 10000);
			ZipFile zip = null;

			try
			{
				zip = ZipFile.Read(filePath);
				if (Directory.Exists(tempFolder))
				{
					Directory.Delete(tempFolder, true);
				}
				zip.ExtractAll(tempFolder, true);
			}
			catch (ZipException)
			{
				// Only archive errors are handled here; callers must check for a null result.
				MessageDialog.ShowErrorDialog("Import failed", "The file may be corrupt.");
				return null;
			}
			// creating datetime
			var dateTime = DateTime.Now;

			// read backup file
			var doc = new XmlDocument();
			doc.Load(tempFolder + "\\data.xml");
			var rootNode = doc.SelectSingleNode("Take");

			// root properties
			rootNode.SelectSingleNode("Id");
			var rating = rootNode.SelectSingleNode("Rating");
			var date = rootNode.SelectSingleNode("Date");

			if (date != null)
			{
				// Dates are stored as tick counts, not formatted text; with no Date node the
				// import time is used.
				dateTime = convertDateTimeFromString(date.InnerText);
			}

			rootNode.SelectSingleNode("VideoAngles");
            

			// nodes
			var sessionNode = rootNode.SelectSingleNode("Session");
			var studentNode = rootNode.SelectSingleNode("StudentData");
			var dataNode = rootNode.SelectSingleNode("Data");

			// data nodes
			var forcePlateNode = dataNode.SelectSingleNode("ForcePlateData");
			var stanceNode = dataNode.SelectSingleNode("StanceData");
			var launchNode = dataNode.SelectSingleNode("LaunchMonitordata");
			var videoClipsNode = dataNode.SelectSingleNode("VideoClips");

			// parsing
			Session session = new Session();
			// The student is read only when a Session node exists; otherwise the session has no
			// student and clips go to the import path.
			if (sessionNode != null)
			{
				var s_name = sessionNode.SelectSingleNode("Name");
				session.Name = s_name.InnerText;
				var s_date = sessionNode.SelectSingleNode("DateTicks");
				if (s_date != null)
				{
					session.Date = convertDateTimeFromString(s_date.InnerText);
				}

				session.Student = parseStudentData(studentNode);
			} else
			{
				session.Student = null;
			}

			// Take DB takes a Hardware data which
			// aggregates all elements such as
			// strokedata, forceplatedata, pressuredata
			HardwareData hDATA = new HardwareData(parseForcePlateData(forcePlateNode),
				parseLaunchMonitorData(launchNode),
				parseStanceData(stanceNode));


			Take take = new Take(hDATA) { Session = session };
            take.Date = dateTime;

			// Any other rating text leaves the Take's rating at whatever the Take starts with.
			switch (rating.InnerText)
			{
				case "OneStar":
					take.Rating = RatingEnum.OneStar;
					break;
				case "TwoStar":
					take.Rating = RatingEnum.TwoStar;
					break;
				case "ThreeStar":
					take.Rating = RatingEnum.ThreeStar;
					break;
			}

			// Must run before the temporary folder is deleted, because it moves the clip files out
			// of that folder.
			parseVideoClips(take, videoClipsNode, tempFolder);

			if (Directory.Exists(tempFolder))
			{
				Directory.Delete(tempFolder, true);
			}

			return take;
		}

		/// <summary>
		/// Reads the student fields; any exception, such as from a missing element, yields a
		/// placeholder student instead.
		/// </summary>
		private static Student parseStudentData(XmlNode node)
		{
			try
			{
				var s_firstname = selectData(node, "Firstname");
				var s_lastname = selectData(node, "Lastname");
				var s_birthyear = selectData(node, "BirthYear");
				selectData(node, "Address");
				var s_email = selectData(node, "Email");
				var s_handicap = selectData(node, "Handicap");
				selectData(node, "Info");
				var s_links = selectData(node, "Links");
				bool linkData = false;
				// Case-sensitive match, so "true" gives false; a missing Links element gives null
				// here, and the call throws into the fallback below.
				if (s_links.Equals("True"))
				{
					linkData = true;
				}

				return new Student(s_firstname,
					s_lastname,
					s_birthyear,
					s_handicap,
					"",
					s_email,
					linkData);
			}
			catch (Exception e)
			{
				Log.Debug("Could not load student data from XML file. " + e);
			}
			
			Student student = new Student();
			student.FirstName = "CreateDefaultInstructor";
			student.LastName = "CreateDefaultInstructor";
			return student;
		}

		/// <summary>
		/// True only when path resolves under folder. For folder "C:\a", "C:\a\b.mp4" passes, while
		/// "C:\a\..\x.mp4" resolves to "C:\x.mp4" and fails; the appended separator also keeps
		/// "C:\ab\x.mp4" from matching. Invalid paths return false.
		/// </summary>
		private static bool isInsideFolder(string folder, string path)
		{
			try
			{
				string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The text is a tick count; "0" gives DateTime.MinValue, and non-numeric text throws.
		/// </summary>
		private static DateTime convertDateTimeFromString(string date)
		{
			DateTime parsedDate = new DateTime(Convert.ToInt64(date));
			return parsedDate;
		}

		/// <summary>
		/// Returns null rather than throwing when the child is missing; a null parent still throws.
		/// </summary>
		private static string selectData(XmlNode parent, string path)
		{
			var node = parent.SelectSingleNode(path);
			if (node != null)
			{
				return node.InnerText;
			}
			return null;
		}

		/// <summary>
		/// Turns each StanceSample into a row-by-column integer matrix with a timestamp; returns
		/// null when there is no stance node.
		/// </summary>
		private static IPressureData parseStanceData(XmlNode stanceNode)
		{
			if (stanceNode == null)
			{
				Log.Debug("Could not load pressure data from XML file. ");
				return null;
			}
			var datapoints = new DBPressureData();

			var nodeList = stanceNode.SelectNodes("StanceSample");
			if (nodeList != null)
			{

				foreach (XmlNode node in nodeList)
				{
					var rowList = node.SelectNodes("Row");

					int maxColumns = 0;
					foreach (XmlNode r in rowList)
						maxColumns = Math.Max(maxColumns, r.SelectNodes("Data").Count);
					// Sized by the widest row; shorter rows keep zeros in their trailing cells.
					int[,] nData = new int[rowList.Count, maxColumns];

					int rowCount = 0;
					foreach (XmlNode rowNode in rowList)
					{
						var columnList = rowNode.SelectNodes("Data");
						int columnCount = 0;
						if (columnList != null)
							foreach (XmlNode dataNode in columnList)
							{
								// Parsed with the current culture, unlike the force plate values.
								nData[rowCount, columnCount] = Convert.ToInt32(dataNode.InnerText);
								columnCount++;
							}
						rowCount++;
					}

					// Cell spacing comes from the current pad settings, not from the file.
					var size = SettingsModel.Instance.Hardware.PressurePad.CellSpacing;

					node.SelectSingleNode("CellSpacing");

					size = SettingsModel.Instance.Hardware.PressurePad.CellSpacing;

					// Only the first comma is removed, so "1,234" becomes 1234 ms; a second comma
					// would make the conversion throw.
					string ts = node.SelectSingleNode("TimeStamp").InnerText;
					if(ts.Contains(","))
					{
						var i = ts.IndexOf(',');
						ts = ts.Remove(i, 1);
					}

					var sample = new DBPressureSample()
					{
						TimeStamp = TimeSpan.FromMilliseconds(Convert.ToInt32(ts)),
						Data = nData,
						CellSpacing = size
					};
					sample.Data = nData;
					datapoints.AddData(sample);
				}
			}

			return datapoints;
		}

		/// <summary>
		/// Reads the body weight and each channel's timed measurements into a buffer keyed by
		/// channel id; returns null when the node is absent.
		/// </summary>
		private static ForcePlateDataBuffer parseForcePlateData(XmlNode forcePlateNode)
		{
			if (forcePlateNode == null)
			{
				Log.Debug("Could not load force plate data from XML file. ");
				return null;
			}

			var datapoints = new ForcePlateDataBuffer();

			try
			{
				datapoints.PersonWeight = Double.Parse(forcePlateNode.SelectSingleNode("PersonWeight").InnerText, _cultureInfo);

				XmlNode channelsNode = forcePlateNode.SelectSingleNode("Channels");
				var nodeList = channelsNode.SelectNodes("Channel");
				if (nodeList != null)
				{
					foreach (XmlNode node in nodeList)
					{
						var id = node.SelectSingleNode("Id");
						int channelId = int.Parse(id.InnerText, _cultureInfo);
						var channel = new List<DataInfo>();
						var dataNodeList = node.SelectNodes("DataInfo");
						if (dataNodeList != null)
						{
							foreach (XmlNode dataNode in dataNodeList)
							{
								var timestamp = dataNode.SelectSingleNode("Time");
								var unit = dataNode.SelectSingleNode("Unit");
								var value = dataNode.SelectSingleNode("Value");

								// Time is read as whole milliseconds, e.g. "250" gives 0.25 s; the
								// unit text goes through SIUnits.Parse.
								var info = new DataInfo(SIUnits.Parse(unit.InnerText), Double.Parse(value.InnerText, _cultureInfo), TimeSpan.FromMilliseconds(Convert.ToInt64(timestamp.InnerText, _cultureInfo)));
								channel.Add(info);
							}
						}

						// Each channel's samples are wrapped in a DataVector before being stored
						// under its id.
						datapoints.AddData(
							 channelId,
							new DataVector(channel));
					}
				}
			}
			catch (Exception e)
			{
				// Channels added before the failure remain, so a partly filled buffer is returned.
				Log.Debug("Could not load force plate data from XML file. " + e);
			}

			return datapoints;
		}

		/// <summary>
		/// Copies the four measurement groups from XML into a stroke record and imports it; returns
		/// null when the node is absent.
		/// </summary>
		private static LaunchMonitorData parseLaunchMonitorData(XmlNode launchNode)
		{

			if (launchNode == null)
			{
				Log.Debug("Could not load launch monitor data from XML file. ");
				return null;
			}

			// create launchmonitor obj
			var launchData = new LaunchMonitorData();
			var data = new DBStrokeData();
			// parse from string to LaunchMonitorData object
			try
			{

				var landingFlatImpactNode = launchNode.SelectSingleNode("LandingFlatImpact");
				data.LandingFlatImpact.Carry = Convert.ToDouble(selectData(landingFlatImpactNode, "Carry"), _cultureInfo);
				data.LandingFlatImpact.HorizontalAngle = Convert.ToDouble(selectData(landingFlatImpactNode, "HorizontalAngle"), _cultureInfo);
				data.LandingFlatImpact.Side = Convert.ToDouble(selectData(landingFlatImpactNode, "Side"), _cultureInfo);
				data.LandingFlatImpact.Speed = Convert.ToDouble(selectData(landingFlatImpactNode, "Speed"), _cultureInfo);
				data.LandingFlatImpact.Time = Convert.ToDouble(selectData(landingFlatImpactNode, "Time"), _cultureInfo);
				data.LandingFlatImpact.Valid = Convert.ToBoolean(selectData(landingFlatImpactNode, "Valid"), _cultureInfo);
				data.LandingFlatImpact.VerticalAngle = Convert.ToDouble(selectData(landingFlatImpactNode, "VerticalAngle"), _cultureInfo);

				var lastMeasuredNode = launchNode.SelectSingleNode("LandingLastMeasured");
				data.LandingLastMeasured.Carry = Convert.ToDouble(selectData(lastMeasuredNode, "Carry"), _cultureInfo);
				data.LandingLastMeasured.HorizontalAngle = Convert.ToDouble(selectData(lastMeasuredNode, "HorizontalAngle"), _cultureInfo);
				data.LandingLastMeasured.Side = Convert.ToDouble(selectData(lastMeasuredNode, "Side"), _cultureInfo);
				data.LandingLastMeasured.Speed = Convert.ToDouble(selectData(lastMeasuredNode, "Speed"), _cultureInfo);
				data.LandingLastMeasured.Time = Convert.ToDouble(selectData(lastMeasuredNode, "Time"), _cultureInfo);
				data.LandingLastMeasured.Valid = Convert.ToBoolean(selectData(lastMeasuredNode, "Valid"), _cultureInfo);
				data.LandingLastMeasured.VerticalAngle = Convert.ToDouble(selectData(lastMeasuredNode, "VerticalAngle"), _cultureInfo);


				var landingTotalNode = launchNode.SelectSingleNode("LandingTotal");
				data.LandingTotal.Carry = Convert.ToDouble(selectData(landingTotalNode, "Carry"), _cultureInfo);
				data.LandingTotal.HorizontalAngle = Convert.ToDouble(selectData(landingTotalNode, "HorizontalAngle"), _cultureInfo);
				data.LandingTotal.Side = Convert.ToDouble(selectData(landingTotalNode, "Side"), _cultureInfo);
				data.LandingTotal.Speed = Convert.ToDouble(selectData(landingTotalNode, "Speed"), _cultureInfo);
				data.LandingTotal.Time = Convert.ToDouble(selectData(landingTotalNode, "Time"), _cultureInfo);
				data.LandingTotal.Valid = Convert.ToBoolean(selectData(landingTotalNode, "Valid"), _cultureInfo);
				data.LandingTotal.VerticalAngle = Convert.ToDouble(selectData(landingTotalNode, "VerticalAngle"), _cultureInfo);

				var launchDataNode = launchNode.SelectSingleNode("LaunchData");
				data.LaunchData.AttackAngle = Convert.ToDouble(selectData(launchDataNode, "AttackAngle"), _cultureInfo);
				data.LaunchData.BallHorizontalAngle = Convert.ToDouble(selectData(launchDataNode, "BallHorizontalAngle"), _cultureInfo);
				data.LaunchData.BallSpeed = Convert.ToDouble(selectData(launchDataNode, "BallSpeed"), _cultureInfo);
				data.LaunchData.BallVerticalAngle = Convert.ToDouble(selectData(launchDataNode, "BallVerticalAngle"), _cultureInfo);
				data.LaunchData.ClubPath = Convert.ToDouble(selectData(launchDataNode, "ClubPath"), _cultureInfo);
				data.LaunchData.ClubSpeed = Convert.ToDouble(selectData(launchDataNode, "ClubSpeed"), _cultureInfo);
				// These three values are set to 0 rather than read from the file.
				data.LaunchData.DynamicLoft = 0;
				data.LaunchData.FaceAngle = 0;
				data.LaunchData.SmashFactor = Convert.ToDouble(selectData(launchDataNode, "SmashFactor"), _cultureInfo);
				data.LaunchData.SpinAxisHorizontal = Convert.ToDouble(selectData(launchDataNode, "SpinAxisHorizontal"), _cultureInfo);
				data.LaunchData.SpinAxisVertical = Convert.ToDouble(selectData(launchDataNode, "SpinAxisVertical"), _cultureInfo);
				data.LaunchData.SpinRate = 0;
				data.LaunchData.SwingPlaneHorizontal = Convert.ToDouble(selectData(launchDataNode, "SwingPlaneHorizontal"), _cultureInfo);
				data.LaunchData.SwingPlaneVertical = Convert.ToDouble(selectData(launchDataNode, "SwingPlaneVertical"), _cultureInfo);

				// Reached only when every conversion succeeded; otherwise an empty
				// LaunchMonitorData is returned.
				launchData.Import(data);
			}
			catch (Exception e)
			{
				Log.Debug("Could not load launch monitor data from XML file. " + e);
			}
			return launchData;
		}

		/// <summary>
		/// Moves each clip's video from the temporary folder into the session folder, loads its
		/// thumbnail and adds the clip to the take.
		/// </summary>
		private static void parseVideoClips(Take take, XmlNode videoClipsNode, string tempFolder)
		{
			var nodeList = videoClipsNode.SelectNodes("Clip");
			if (nodeList == null)
			{
				return;
			}

			string studentSessionSaveFolder = (take.Session != null && take.Session.Student != null) ? FileStorage.GetStudentSessionFolder(take.Session.Student, take.Session) : ApplicationPaths.ImportPath;

			foreach (XmlNode out_node in nodeList)
			{
				var s_videoFileName = selectData(out_node, "VideoFilename");
				var thumbnailName = selectData(out_node, "ThumbnailFilename");
				VideoClip clip = new VideoClip()
				{
					Name = selectData(out_node, "Name"),
					Filepath = Path.Combine(studentSessionSaveFolder, s_videoFileName)
				};

				// Skips a clip whose file name would resolve outside the destination folder or
				// outside the temporary folder.
				if (!isInsideFolder(studentSessionSaveFolder, clip.Filepath) || !isInsideFolder(tempFolder, tempFolder + "\\" + s_videoFileName))
				{
					Log.Debug("Takeimporter: Video clip file name does not lie within the session folder, skipping clip.");
					continue;
				}

				var s_primaryClip = selectData(out_node, "IsPrimaryClip");
				if (s_primaryClip != null)
				{
					clip.IsPrimaryClip = bool.Parse(s_primaryClip);
				}

				try
				{
					var srcFile = tempFolder + "\\" + selectData(out_node, "VideoFilename");

					// Thrown to reach the outer catch, which logs it; the clip is still added
					// below with a path to a file that was not moved.
					if (!File.Exists(srcFile))
					{
						throw new Exception("Could not find video clip file to move.");
					}
					if (File.Exists(clip.Filepath))
					{
						try
						{
							// Tests that nothing else holds the existing file for writing; if so
							// it is replaced, otherwise the catch keeps it and stores under a new
							// name.
							var stream = new FileStream(clip.Filepath, FileMode.Open, FileAccess.Write, FileShare.Read);
							stream.Close();
							File.Delete(clip.Filepath);
							File.Move(srcFile, clip.Filepath);
						}
						catch (Exception)
						{
							// the take has already been imported and the clips were already moved.  Make a new file.
							Random rnd = new Random();
							// A random 0–9999 prefix, e.g. "swing.mp4" becomes "4821swing.mp4".
							s_videoFileName = rnd.Next(0, 10000) + s_videoFileName;
							clip.Filepath = Path.Combine(studentSessionSaveFolder, s_videoFileName);
							File.Move(srcFile, clip.Filepath);
							
							Log.Debug("File already existed and was already opened by another application. Made a new copy with random identifier.");
						}
					}
					else
					{
						File.Move(srcFile, clip.Filepath);
					}

					try
					{
						// Opening for read confirms the moved video is reachable before the
						// thumbnail is loaded.
						var videoStream = new FileStream(clip.Filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						videoStream.Close();

						var thumbnailFile = Path.Combine(tempFolder, thumbnailName);
						if (!isInsideFolder(tempFolder, thumbnailFile))
						{
							throw new FileNotFoundException("Thumbnail file does not lie within the import folder.");
						}
						var stream = File.Open(thumbnailFile, FileMode.Open);
						var img = Image.FromStream(stream);
						// The image is copied into a new Bitmap because an image from
						// Image.FromStream needs its stream open; the copy stays valid after both
						// are closed.
						clip.Thumbnail = new Bitmap(img);
						img.Dispose();
						stream.Close();
					}
					catch (Exception)
					{
						Log.Debug("Takeimporter: Could not find thumbnail, using null.");
						clip.Thumbnail = null;
					}
				}
				catch (Exception e)
				{
					Log.Debug("Could not overwrite existing video clip when importing take. It may already be imported and in use. " + e);
				}
				// Every clip that passed the folder check is added, even when moving its file
				// failed.
				take.Data.Video.Add(clip);
			}
		}
	}
}
