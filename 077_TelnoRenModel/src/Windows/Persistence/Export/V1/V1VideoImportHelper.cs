/*
 * Imports students and their videos from a V1 Access database into V1Student objects, each holding
 * its list of V1Video records. All students are read first. Each video row is then attached to a
 * student by serial number, by name, or to a newly made student, and students left without videos
 * are dropped. Both tables are read over one connection that the public method opens and disposes.
 * A failure while reading either table makes the whole import return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using MotionCatalyst.Logging;
using TelnoRen.Model.Persistence.Export.V1;

namespace TelnoRen.Model.Windows.Persistence.Export.V1;

public sealed class V1VideoImportHelper : BaseMDBParser
{
    /// <summary>
    /// Returns null when the connection did not reach the Open state or when either table failed to
    /// read. The list is fully built before the connection is disposed at the end of this method.
    /// </summary>
    public IEnumerable<V1Student>? GetV1StudentsAndVideos(string filepath)
    {
        using var connection = Connect(filepath);
        return IsConnected ? CreateStudentsWithVideos(connection!) : null;
    }

    private List<V1Student>? CreateStudentsWithVideos(OleDbConnection connection)
    {
        var students = new List<V1Student>();
        try
        {
            // A failure here ends the import, so no video is read against a partial or empty
            // student list.
            using var studentCommand = new OleDbCommand("SELECT * FROM Students", connection);
            using var studentReader = studentCommand.ExecuteReader();
            while (studentReader.Read())
            {
                var student = GetStudent(studentReader);
                // Each student starts with an empty list so that videos can be added to it and so
                // that the final filter can drop students that received none.
                student.Videos = new List<V1Video>();
                students.Add(student);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to get students from V1 database");
            return null;
        }

        try
        {
            using var command = new OleDbCommand("SELECT * FROM Videos", connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var video = GetVideo(reader);
                // A video's Student value is compared with each student's Serial. If serials
                // repeat, the first student in read order wins.
                var student = students.FirstOrDefault(s => s.Serial == video.Student);
                if (student != null)
                {
                    student.Videos.Add(video);
                }
                else
                {
                    // A video whose student serial matches nobody goes to a student named after
                    // the video's instructor. When the instructor is empty it goes to the name
                    // V1Student, which is also the name given to students read with an empty name.
                    var studentName = string.IsNullOrEmpty(video.Instructor) ? "V1Student" : video.Instructor;
                    var studentByName = students.FirstOrDefault(vid => vid.Name == studentName);
                    if (studentByName != null)
                    {
                        studentByName.Videos.Add(video);
                    }
                    else
                    {
                        // A student made here carries only the name and this video. Later
                        // unmatched videos with the same fallback name join it through the name
                        // lookup above.
                        var createdStudent = new V1Student
                                             {
                                                 Name = studentName,
                                                 Videos = new List<V1Video> { video }
                                             };
                        students.Add(createdStudent);
                    }
                }
            }
        }
        catch (Exception)
        {
            Log.Model.Error("Failed to parse V1 videos");
            return null;
        }

        // Students that got no video, such as a Students row that no Videos row points to, are
        // left out of the result.
        return students.Where(s => s.Videos.Count > 0).ToList();
    }

    /// <summary>
    /// Reads one Students row. Text and number fields go through the base readers, so an empty Name
    /// arrives as an empty string and an empty number as -1.
    /// </summary>
    private V1Student GetStudent(OleDbDataReader studentsReader)
    {
        // SmartPhone, DefaultColor and Broadband are converted straight from the reader, without
        // the base fallbacks. A DBNull in any of them throws, and through the caller's catch the
        // import ends with null.
        var student = new V1Student
                      {
                          Serial = GetInt(studentsReader, "Serial") ?? default,
                          Name = GetString(studentsReader, "Name"),
                          NickName = GetString(studentsReader, "NickName"),
                          LeftHanded = GetString(studentsReader, "LeftHanded"),
                          Gender = GetInt(studentsReader, "Gender") ?? default,
                          Birthday = GetDateTime(studentsReader, "Birthday") ?? default,
                          Age = GetInt(studentsReader, "Age") ?? default,
                          Tags = GetString(studentsReader, "Tags"),
                          Instructor = GetString(studentsReader, "Instructor"),
                          Notes2 = GetString(studentsReader, "Notes2"),
                          Height = GetString(studentsReader, "Height"),
                          Address1 = GetString(studentsReader, "Address1"),
                          Address2 = GetString(studentsReader, "Address2"),
                          City = GetString(studentsReader, "City"),
                          State = GetString(studentsReader, "State"),
                          PostalCode = GetString(studentsReader, "PostalCode"),
                          Country = GetString(studentsReader, "Country"),
                          Phone = GetString(studentsReader, "Phone"),
                          Email = GetString(studentsReader, "Email"),
                          SmartPhone = Convert.ToBoolean(studentsReader["SmartPhone"]),
                          BodyType = GetInt(studentsReader, "BodyType") ?? default,
                          SmarterId = GetInt(studentsReader, "SmarterId") ?? default,
                          Visits = GetInt(studentsReader, "Visits") ?? default,
                          Color = GetInt(studentsReader, "Color") ?? default,
                          DefaultColor = Convert.ToBoolean(studentsReader["DefaultColor"]),
                          Broadband = Convert.ToBoolean(studentsReader["Broadband"])
                      };
        // The placeholder text "email" is cleared.
        if (student.Email == "email")
        {
            student.Email = "";
        }
        // An empty name becomes V1Student, the same fallback name used for videos with no
        // instructor, so those videos collect under the first such student.
        if (student.Name == string.Empty)
        {
            student.Name = "V1Student";
        }
        return student;
    }

    /// <summary>
    /// Maps one Videos row. The Student cell is narrowed to short for the serial match, and Trace0
    /// and Trace1 keep the raw reader objects, DBNull included. CameraAngle is read from LeftView,
    /// Description from SensorPlateDetected and Speed from Distance. ApproachAngle is read as a
    /// double and cast to the enum, which truncates, so 2.7 becomes member value 2.
    /// </summary>
    private V1Video GetVideo(OleDbDataReader dbRecordReader)
        => new()
           {
               Serial = GetInt(dbRecordReader, "Serial") ?? default,
               Path = GetString(dbRecordReader, "Path"),
               Student = (short)(GetInt(dbRecordReader, "Student") ?? default),
               Category = GetString(dbRecordReader, "Category"),
               Tags = GetString(dbRecordReader, "Tags"),
               Id = GetString(dbRecordReader, "Id"),
               Stars = GetInt(dbRecordReader, "Stars") ?? default,
               Frames = GetInt(dbRecordReader, "Frames") ?? default,
               FrameRate = GetInt(dbRecordReader, "FrameRate") ?? default,
               InstructorId = GetInt(dbRecordReader, "InstructorId") ?? default,
               IGASwingId = GetInt(dbRecordReader, "IGASwingId") ?? default,
               SwingPos1 = GetInt(dbRecordReader, "SwingPos1") ?? default,
               SwingPos2 = GetInt(dbRecordReader, "SwingPos2") ?? default,
               SwingPos3 = GetInt(dbRecordReader, "SwingPos3") ?? default,
               SwingPos4 = GetInt(dbRecordReader, "SwingPos4") ?? default,
               SwingPos5 = GetInt(dbRecordReader, "SwingPos5") ?? default,
               SwingPos6 = GetInt(dbRecordReader, "SwingPos6") ?? default,
               SwingPos7 = GetInt(dbRecordReader, "SwingPos7") ?? default,
               SwingPos8 = GetInt(dbRecordReader, "SwingPos8") ?? default,
               CameraAngle = (V1CameraAngle)(GetInt(dbRecordReader, "LeftView") ?? default),
               Description = GetString(dbRecordReader, "SensorPlateDetected"),
               Notes = GetString(dbRecordReader, "Notes"),
               Flip = GetDouble(dbRecordReader, "Flip") ?? default,
               Zoom = GetDouble(dbRecordReader, "Zoom") ?? default,
               SliderPos = GetInt(dbRecordReader, "SliderPos") ?? default,
               SliderPosY = GetInt(dbRecordReader, "SliderPosY") ?? default,
               Attributes = GetInt(dbRecordReader, "Attributes") ?? default,
               Trace0 = dbRecordReader["Trace0"],
               Trace1 = dbRecordReader["Trace1"],
               SwingPlane = GetString(dbRecordReader, "SwingPlane")!,
               Instructor = GetString(dbRecordReader, "Instructor"),
               Location = GetString(dbRecordReader, "Location"),
               Focus = GetString(dbRecordReader, "Focus"),
               Club = GetString(dbRecordReader, "Club"),
               ClubType = GetInt(dbRecordReader, "ClubType") ?? default,
               ClubPath = (V1ClubPath)(GetInt(dbRecordReader, "ClubPath") ?? default),
               ClubFaceAngle = (V1ClubFaceAngle)(GetInt(dbRecordReader, "ClubFaceAngle") ?? default),
               ContactSpot = (V1ContactSpot)(GetInt(dbRecordReader, "ContactSpot") ?? default),
               Speed = GetDouble(dbRecordReader, "Distance") ?? default,
               LaunchAngle = GetDouble(dbRecordReader, "LaunchAngle") ?? default,
               ApproachAngle = (V1ApproachAngle)(GetDouble(dbRecordReader, "ApproachAngle") ?? default),
               HCurving = GetDouble(dbRecordReader, "HCurving") ?? default,
               VCurving = GetDouble(dbRecordReader, "VCurving") ?? default,
               Trajectory = GetDouble(dbRecordReader, "Trajectory") ?? default,
               TabDate = GetDateTime(dbRecordReader, "TabDate") ?? default
           };
}
