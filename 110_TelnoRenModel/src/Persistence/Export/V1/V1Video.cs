/*
 * Plain data holder for one video in the version 1 export format, with settable properties and no
 * logic. A V1Student lists these in its Videos collection.
 */
using System;
using System.IO;

namespace TelnoRen.Model.Persistence.Export.V1
{
    public sealed class V1Video
    {
        /// <summary>
        /// The five V1-prefixed properties use their own types, while SwingPlane, Trace0 and Trace1
        /// are typed object and can hold any value.
        /// </summary>
        public V1ApproachAngle ApproachAngle { get; set; }
        public int Attributes { get; set; }
        public V1CameraAngle CameraAngle { get; set; }
        public string Category { get; set; }
        public string Club { get; set; }
        public V1ClubFaceAngle ClubFaceAngle { get; set; }
        public V1ClubPath ClubPath { get; set; }
        public int ClubType { get; set; }
        public V1ContactSpot ContactSpot { get; set; }
        public string Description { get; set; }
        public double Flip { get; set; }
        public string Focus { get; set; }
        public int FrameRate { get; set; }
        public int Frames { get; set; }
        public double HCurving { get; set; }
        /// <summary>
        /// Id is a string, separate from the integer Serial, IGASwingId and InstructorId fields.
        /// </summary>
        public string Id { get; set; }
        public int IGASwingId { get; set; }
        public string Instructor { get; set; }
        public int InstructorId { get; set; }
        public double LaunchAngle { get; set; }
        public string Location { get; set; }
        public string Notes { get; set; }
        public string Path { get; set; }
        public int Serial { get; set; }
        public int SliderPos { get; set; }
        public int SliderPosY { get; set; }
        public double Speed { get; set; }
        public int Stars { get; set; }
        /// <summary>
        /// Student is a short, while the other integer fields are int.
        /// </summary>
        public short Student { get; set; }
        public Object SwingPlane { get; set; }
        /// <summary>
        /// Eight separate properties, SwingPos1 through SwingPos8, hold the positions rather than a
        /// collection.
        /// </summary>
        public int SwingPos1 { get; set; }
        public int SwingPos2 { get; set; }
        public int SwingPos3 { get; set; }
        public int SwingPos4 { get; set; }
        public int SwingPos5 { get; set; }
        public int SwingPos6 { get; set; }
        public int SwingPos7 { get; set; }
        public int SwingPos8 { get; set; }
        /// <summary>
        /// TabDate is non-nullable, so it is DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime TabDate { get; set; }
        public string Tags { get; set; }
        public Object Trace0 { get; set; }
        public Object Trace1 { get; set; }
        public double Trajectory { get; set; }
        public double VCurving { get; set; }
        public double Zoom { get; set; }
    }
}
