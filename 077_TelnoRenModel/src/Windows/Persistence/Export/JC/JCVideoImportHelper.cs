/*
 * Reads student and video-clip records from an OLE DB database file and groups the clips under the
 * student each belongs to, for import. GetJCStudentsAndVideos opens the connection through the
 * base parser and remembers the file path. CreateJCStudentsAndVideos then reads the Person table
 * and the VideoClip table in that order, attaching each clip to its owner. The Get and Parse
 * helpers turn single reader rows and column strings into JCStudent and JCVideo values.
 */
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Linq;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using TelnoRen.Model.Persistence.Export.JC;

namespace TelnoRen.Model.Windows.Persistence.Export.JC
{
    public sealed class JCVideoImportHelper : BaseMDBParser
    {
        /// <summary>
        /// Set by GetJCStudentsAndVideos before the reading starts, because
        /// CreateJCStudentsAndVideos builds the clip folder path from it rather than from the
        /// connection.
        /// </summary>
        string _filepath;

        public IEnumerable<JCStudent> GetJCStudentsAndVideos(string filepath)
        {
            _filepath = filepath;

            
            // The returned list is fully built before the using block ends, so disposing the
            // connection here does not affect the result.
            using( var connection = Connect(filepath) )
            {
                // Returns null, not an empty list, when the base parser reports no connection, so
                // callers must handle both null and empty results.
                if( !IsConnected )
                    return null;

                return CreateJCStudentsAndVideos(connection);
            }
        }

        /// <summary>
        /// Students are read first so that every clip can be matched against the full list. A
        /// failure while reading students is only logged, and processing continues with the
        /// students read so far. A failure while reading clips discards everything and returns
        /// null.
        /// </summary>
        private List<JCStudent> CreateJCStudentsAndVideos(OleDbConnection connection)
        {

            List<JCStudent> students = new List<JCStudent>();

            try
            {
                string getStudentsQuery = "SELECT * FROM Person";
                using( OleDbCommand command = new OleDbCommand(getStudentsQuery, connection) )
                {
                    OleDbDataReader studentsReader = command.ExecuteReader();

                    while( studentsReader.Read() )
                    {
                        // A null ID column becomes 0 in GetStudent, so several such rows share ID
                        // 0.
                        JCStudent student = GetStudent(studentsReader);

                        student.Videos = new List<JCVideo>();
                        students.Add(student);
                    }
                }
            }
            catch( Exception ex )
            {
                Log.Model.Error(ex, "Failed to get students from JC database");
            }

            try
            {
                FileInfo fileInfo = new FileInfo(_filepath);
                // For a database at C:\Data\jc.mdb, the base path is C:\Data\Capture.
                var videoClipBasePath = fileInfo.DirectoryName + $"\\Capture";
                
                string getVideosQuery = "SELECT * FROM VideoClip";
                using( OleDbCommand command = new OleDbCommand(getVideosQuery, connection) )
                {
                    OleDbDataReader videoReader = command.ExecuteReader();

                    while( videoReader.Read() )
                    {
                        JCVideo video = GetVideo(videoReader, videoClipBasePath);

                        // Takes the first student with a matching ID. With 200 students and 5,000
                        // clips this is a linear search for each clip.
                        var container = students.FirstOrDefault((s) => s.ID == video.PersonID);

                        if( container != null )
                            container.Videos.Add(video);
                        else
                        {
                            string studentFirstName = "JC";
                            string studentLastName = "Student";

                            // Clips with no owner are collected under one catch-all student. It is
                            // found by comparing joined names, so "JC" + "Student" gives
                            // "JCStudent", and any existing Person row whose names join to the
                            // same text receives these clips as well.
                            JCStudent container2 = students.FirstOrDefault((vid) => vid.FirstName + vid.LastName == studentFirstName + studentLastName);

                            if( container2 != null )
                                container2.Videos.Add(video);
                            else
                            {
                                // Created only once. Later unowned clips find it through the name
                                // match above. Its ID stays at the default value.
                                JCStudent newstudent = new JCStudent
                                {
                                    FirstName = studentFirstName,
                                    LastName = studentLastName,
                                    Videos = new List<JCVideo>() { video },
                                };

                                students.Add(newstudent);
                            }
                        }
                    }
                }
            }
            catch( Exception )
            {
                Log.Model.Error("Failed to parse JC videos");
                return null;
            }

            // Students with no clips are dropped, so the result holds only people who have at
            // least one video.
            return students.Where((s) => s.Videos.Count > 0).ToList();
        }


        private JCStudent GetStudent(OleDbDataReader studentsReader)
        {
            // Numeric columns that read as null default to 0. LeftHanded is always false because
            // no column is read for it.
            JCStudent student = new JCStudent
            {
                ID = GetInt(studentsReader, "ID") ?? 0,
                FirstName = GetString(studentsReader, "FirstName"),
                LastName = GetString(studentsReader, "LastName"),
                Address = GetString(studentsReader, "Address"),
                Address2 = GetString(studentsReader, "Address2"),
                City = GetString(studentsReader, "City"),
                State = GetString(studentsReader, "State"),
                PostalCode = GetString(studentsReader, "Zip"),
                Phone = GetString(studentsReader, "Phone"),
                Email = GetString(studentsReader, "AltPhone"),
                LeftHanded = false,
                Role = ParseRole(GetString(studentsReader, "Role")),
                LastLessonNumber = GetInt(studentsReader, "LastLessonNumber") ?? 0,
                Comment = GetString(studentsReader, "Comment"),
                InstructorID = GetInt(studentsReader, "InstructorID") ?? 0,
            };

            return student;
        }

        private JCVideo GetVideo(OleDbDataReader videoReader, string videoClipBasePath)
        {
            JCVideo video = new JCVideo
            {
                PersonID = GetInt(videoReader, "PersonID") ?? 0,
                Person2ID = GetInt(videoReader, "Person2ID") ?? 0,
                ComparisonClipID = GetInt(videoReader, "ComparisonClipID") ?? 0,
                TabDate = GetDateTime(videoReader, "DateTimeStamp") ?? new DateTime(),
                VideoClipFileName = videoClipBasePath + "/" + GetString(videoReader, "VideoClipFileName"),
                VideoClipName = GetString(videoReader, "VideoClipName"),
                Club = ParseClub(GetString(videoReader, "Club")), //converted from string
                CameraAngle = GetString(videoReader, "View"),
                Comment = GetString(videoReader, "Comment"),
                LastDisplayPos = GetInt(videoReader, "LastDisplayPos") ?? 0,
                SoundMarkFieldNumber = GetInt(videoReader, "SoundMarkFieldNbr") ?? 0,
                BackOfStrokeFieldNumber = GetInt(videoReader, "BackOfStrokeFieldNbr") ?? 0,
                ClipType = ParseClipType(GetString(videoReader, "ClipType")), // converted from string
                TabFieldPosition = GetInt(videoReader, "TabFieldPos") ?? 0,
                LessonNumber = GetInt(videoReader, "LessonNbr") ?? 0,
                ImpactPosition = ParseImpactFrame(GetString(videoReader, "TabString")),
                TrimIn = GetInt(videoReader, "TrimIn") ?? 0,
                TrimOut = GetInt(videoReader, "TrimOut") ?? 0,
                IsImported = GetBool(videoReader, "IsImported"),
                IsAutoCapture = GetBool(videoReader, "IsAutoCap"),
                Mirror = GetBool(videoReader, "Mirror"),
                Frames = GetInt(videoReader, "Frames") ?? 0,
                Overlay = videoReader[ "Overlay" ],
                GlobalID = GetString(videoReader, "GlobalID"),
                Calibration = videoReader[ "Calibration" ]
            };

            return video;
        }

        string ParseClipType(string clipType)
        {
            // The clipType argument is ignored, and every clip gets the same value.
            return "Swing";
        }



        Club ParseClub( string clubName )
        {
            // The keys are compared case-insensitively, so "driver" and "DRIVER" both map to
            // Driver. Names that are not listed map to Other, while Name keeps the text exactly as
            // read.
            var dict = new Dictionary<string, ClubTypeEnum>(StringComparer.OrdinalIgnoreCase)
                          {
                              {"Driver", ClubTypeEnum.Driver},
                              {"3 Wood", ClubTypeEnum.Wood},
                              {"4 Wood", ClubTypeEnum.Wood},
                              {"5 Wood", ClubTypeEnum.Wood},
                              {"7 Wood", ClubTypeEnum.Wood},
                              {"1 Iron", ClubTypeEnum.Iron},
                              {"2 Iron", ClubTypeEnum.Iron},
                              {"3 Iron", ClubTypeEnum.Iron},
                              {"4 Iron", ClubTypeEnum.Iron},
                              {"5 Iron", ClubTypeEnum.Iron},
                              {"6 Iron", ClubTypeEnum.Iron},
                              {"7 Iron", ClubTypeEnum.Iron},
                              {"8 Iron", ClubTypeEnum.Iron},
                              {"9 Iron", ClubTypeEnum.Iron},
                              {"Pitching Wedge", ClubTypeEnum.Wedge},
                              {"Sand Wedge", ClubTypeEnum.Wedge},
                              {"Lob Wedge", ClubTypeEnum.Wedge},
                              {"Putter", ClubTypeEnum.Putter},
                          };

            var club = new Club
            {
                Type = dict.GetValueOrDefault(clubName, ClubTypeEnum.Other),
                Name = clubName
            };

            return club;
        }

        /// <summary>
        /// Needs at least seven comma-separated items and uses the sixth one, halved by integer
        /// division. For example, "a,b,c,d,e,121,g" gives 121 / 2 = 60. Fewer items, a null string
        /// or a non-numeric sixth item all give 0.
        /// </summary>
        int ParseImpactFrame(string tabStrings)
        {
            try
            {
                var items = tabStrings.Split(',');

                if( items.Length > 6 )
                {
                    int impactFrame = Convert.ToInt32(items[ 5 ]);
                    return impactFrame / 2;
                }
            }
            catch( Exception )
            {
                return 0;
            }

            return 0;
        }

        JCRole ParseRole(string role)
        {
            // The comparison is exact and case-sensitive, so "student", null or any unknown text
            // falls back to Student.
            if( role == "Student" )
                return JCRole.Student;
            else if( role == "Instructor" )
                return JCRole.Instructor;
            else if( role == "Pro" )
                return JCRole.Pro;
            else if( role == "Woman Example" )
                return JCRole.WomanExample;
            else if( role == "Visitor" )
                return JCRole.Visitor;
            else
                return JCRole.Student;
        }
    }
}
