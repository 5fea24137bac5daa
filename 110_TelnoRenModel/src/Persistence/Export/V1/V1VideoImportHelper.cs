/*
 * Reads students and their videos from an OleDb database and returns them as V1Student objects,
 * each holding its own videos. GetV1StudentsAndVideos opens the connection, and
 * CreateStudentsWithVideos then reads every Students row before any Videos row, so each video is
 * matched against the complete student list. GetStudent and GetVideo each map one reader row,
 * using the base parser's GetInt, GetString, GetDouble and GetDateTime helpers and putting
 * defaults in place of nulls. A video whose student serial has no match is attached to a student
 * named after the video's instructor, created when needed. A failure on either table returns null
 * rather than a partial list.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MotionCatalyst.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;

namespace TelnoRen.Model.Persistence.Export.V1
{
    /// <summary>
    /// Imports V1 videos, auto-generates students if they don't exist in V1 and returns them.
    /// </summary>
    public sealed class V1VideoImportHelper : BaseMDBParser
    {
        /// <summary>
        /// Returns null both when the base parser reports no connection and when either table fails
        /// to read, so callers cannot tell these cases apart. The connection is disposed before the
        /// method returns.
        /// </summary>
        public IEnumerable<V1Student> GetV1StudentsAndVideos(string filepath)
        {
            using (var activeConnection = this.Connect(filepath))
            {
                if (!IsConnected) return null;

                List<V1Student> newStudents = CreateStudentsWithVideos(activeConnection);
                return newStudents;
            }
        }

        private List<V1Student> CreateStudentsWithVideos(OleDbConnection connection)
        {
            List<V1Student> students = new List<V1Student>();

            try
            {
                using (var studentCommand = new OleDbCommand("SELECT * FROM Students", connection))
                {
                    OleDbDataReader studentResult = studentCommand.ExecuteReader();

                    // Each student starts with an empty Videos list so the video pass can append
                    // to it without null checks. The list keeps the table's read order, and that
                    // order decides which student is the first match when serials or names repeat.
                    while (studentResult.Read())
                    {
                        var newStudent = GetStudent(studentResult);
                        newStudent.Videos = new List<V1Video>();
                        students.Add(newStudent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including a failed bool conversion in GetStudent, drops the
                // students already read and ends the import with null.
                Log.Model.Error(ex, "Failed to get students from V1 database");
                return null;
            }

            try
            {
                using (var videoCommand = new OleDbCommand("SELECT * FROM Videos", connection))
                {
                    OleDbDataReader videoResult = videoCommand.ExecuteReader();
                    while (videoResult.Read())
                    {
                        var video = this.GetVideo(videoResult);

                        // Assign video to proper student
                        var student = students.FirstOrDefault(s => s.Serial == video.Student);
                        if (student != null)
                        {
                            student.Videos.Add(video);
                        }
                        else
                        {
                            // This branch handles a video with no student of its serial, for
                            // example a Student of 0 from a null column when no student has Serial
                            // 0. Such a video is grouped by its Instructor text, or under
                            // "V1Student" when that text is null or empty.
                            var studentName = string.IsNullOrEmpty(video.Instructor) ? "V1Student" : video.Instructor;
                            // Matching is by Name. An orphan can therefore join a real student
                            // whose name equals the instructor text, or one whose empty name
                            // GetStudent replaced with "V1Student". A student created below also
                            // collects later orphans with the same name.
                            var existingStudent = students.FirstOrDefault(vid => vid.Name == studentName);
                            if (existingStudent != null)
                            {
                                existingStudent.Videos.Add(video);
                            }
                            else
                            {
                                var newStudent = new V1Student()
                                {
                                    Name = studentName,
                                    Videos = new List<V1Video>() { video }
                                };
                                students.Add(newStudent);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Model.Error("Failed to parse V1 videos");
                return null;
            }

            // Students read from the table that received no videos are dropped. Generated students
            // always hold at least one video, so they stay.
            var filteredStudents = students.Where(s => s.Videos.Count > 0).ToList();
            return filteredStudents;
        }

        private V1Student GetStudent(OleDbDataReader studentsReader)
        {
            // Integer and date columns that read as null become 0 or DateTime.MinValue.
            // SmartPhone, DefaultColor and Broadband are converted straight from the raw field
            // without a null helper, so a DBNull there makes Convert.ToBoolean throw and the
            // caller returns null.
            V1Student newStudent = new V1Student
            {
                Serial = this.GetInt(studentsReader, "Serial") ?? 0,
                Name = this.GetString(studentsReader, "Name"),
                NickName = this.GetString(studentsReader, "NickName"),
                LeftHanded = this.GetString(studentsReader, "LeftHanded"),
                Gender = this.GetInt(studentsReader, "Gender") ?? 0,
                Birthday = this.GetDateTime(studentsReader, "Birthday") ?? DateTime.MinValue,
                Age = this.GetInt(studentsReader, "Age") ?? 0, 
                Tags = this.GetString(studentsReader, "Tags"),
                Instructor = this.GetString(studentsReader, "Instructor"),
                Notes2 = this.GetString(studentsReader, "Notes2"),
                Height = this.GetString(studentsReader, "Height"),
                Address1 = this.GetString(studentsReader, "Address1"),
                Address2 = this.GetString(studentsReader, "Address2"),
                City = this.GetString(studentsReader, "City"),
                State = this.GetString(studentsReader, "State"),
                PostalCode = this.GetString(studentsReader, "PostalCode"),
                Country = this.GetString(studentsReader, "Country"),
                Phone = this.GetString(studentsReader, "Phone"),
                Email = this.GetString(studentsReader, "Email"),
                SmartPhone = Convert.ToBoolean(studentsReader["SmartPhone"]),
                BodyType = this.GetInt(studentsReader, "BodyType") ?? 0,
                SmarterId = this.GetInt(studentsReader, "SmarterId") ?? 0,
                Visits = this.GetInt(studentsReader, "Visits") ?? 0,
                Color = this.GetInt(studentsReader, "Color") ?? 0,
                DefaultColor = Convert.ToBoolean(studentsReader["DefaultColor"]),
                Broadband = Convert.ToBoolean(studentsReader["Broadband"]),
            };

            // A literal "email" value is cleared to an empty string. An empty name gets the same
            // "V1Student" name used for generated students, which lets orphan videos without an
            // instructor join this student.
            if (newStudent.Email == "email") newStudent.Email = "";
            if (newStudent.Name == string.Empty) newStudent.Name = "V1Student";

            return newStudent;
        }

        private V1Video GetVideo(OleDbDataReader dbRecordReader)
        {
            // Several properties come from columns with other names: CameraAngle from LeftView,
            // Description from SensorPlateDetected, Speed from Distance. Enum properties are cast
            // from the stored number, so a null maps to the enum's zero value. ApproachAngle is
            // read as a double and truncated before the cast, so 2.7 becomes 2. Trace0 and Trace1
            // keep the raw field object, which may be DBNull. Student is narrowed to short and
            // compared with a student's Serial in CreateStudentsWithVideos.
            var newVideo = new V1Video()
            {
                Serial = this.GetInt(dbRecordReader, "Serial") ?? 0,
                Path = this.GetString(dbRecordReader, "Path"),
                Student = (short)(this.GetInt(dbRecordReader, "Student") ?? 0),
                Category = this.GetString(dbRecordReader, "Category"),
                Tags = this.GetString(dbRecordReader, "Tags"),
                Id = this.GetString(dbRecordReader, "Id"),
                Stars = this.GetInt(dbRecordReader, "Stars") ?? 0,
                Frames = this.GetInt(dbRecordReader, "Frames") ?? 0,
                FrameRate = this.GetInt(dbRecordReader, "FrameRate") ?? 0,
                InstructorId = this.GetInt(dbRecordReader, "InstructorId") ?? 0,
                IGASwingId = this.GetInt(dbRecordReader, "IGASwingId") ?? 0,
                SwingPos1 = this.GetInt(dbRecordReader, "SwingPos1") ?? 0,
                SwingPos2 = this.GetInt(dbRecordReader, "SwingPos2") ?? 0,
                SwingPos3 = this.GetInt(dbRecordReader, "SwingPos3") ?? 0,
                SwingPos4 = this.GetInt(dbRecordReader, "SwingPos4") ?? 0,
                SwingPos5 = this.GetInt(dbRecordReader, "SwingPos5") ?? 0,
                SwingPos6 = this.GetInt(dbRecordReader, "SwingPos6") ?? 0,
                SwingPos7 = this.GetInt(dbRecordReader, "SwingPos7") ?? 0,
                SwingPos8 = this.GetInt(dbRecordReader, "SwingPos8") ?? 0,
                CameraAngle = (V1CameraAngle)(GetInt(dbRecordReader, "LeftView") ?? 0),
                Description = this.GetString(dbRecordReader, "SensorPlateDetected"),
                Notes = this.GetString(dbRecordReader, "Notes"),
                Flip = this.GetDouble(dbRecordReader, "Flip") ?? 0,
                Zoom = this.GetDouble(dbRecordReader, "Zoom") ?? 0,
                SliderPos = this.GetInt(dbRecordReader, "SliderPos") ?? 0,
                SliderPosY = this.GetInt(dbRecordReader, "SliderPosY") ?? 0, 
                Attributes = this.GetInt(dbRecordReader, "Attributes") ?? 0,
                Trace0 = dbRecordReader["Trace0"],
				Trace1 = dbRecordReader["Trace1"],
                SwingPlane = this.GetString(dbRecordReader, "SwingPlane"),
                Instructor = this.GetString(dbRecordReader, "Instructor"),
                Location = this.GetString(dbRecordReader, "Location"),
                Focus = this.GetString(dbRecordReader, "Focus"),
                Club = this.GetString(dbRecordReader, "Club"),
                ClubType = this.GetInt(dbRecordReader, "ClubType") ?? 0,
                ClubPath = (V1ClubPath)(this.GetInt(dbRecordReader, "ClubPath") ?? 0),
                ClubFaceAngle = (V1ClubFaceAngle)(this.GetInt(dbRecordReader, "ClubFaceAngle") ?? 0),
                ContactSpot = (V1ContactSpot)(GetInt(dbRecordReader, "ContactSpot") ?? 0),
                Speed = this.GetDouble(dbRecordReader, "Distance") ?? 0,
                LaunchAngle = this.GetDouble(dbRecordReader, "LaunchAngle") ?? 0,
                ApproachAngle = (V1ApproachAngle)(int)(this.GetDouble(dbRecordReader, "ApproachAngle") ?? 0),
                HCurving = this.GetDouble(dbRecordReader, "HCurving") ?? 0,
                VCurving = this.GetDouble(dbRecordReader, "VCurving") ?? 0,
                Trajectory = this.GetDouble(dbRecordReader, "Trajectory") ?? 0,
                TabDate = this.GetDateTime(dbRecordReader, "TabDate") ?? DateTime.MinValue
            };

            return newVideo;
        }

    }
}
