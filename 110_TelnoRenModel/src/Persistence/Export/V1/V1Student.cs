/*
 * Plain data holder for a student record in the version 1 export format, with settable properties
 * and no logic. The student's videos are held in the Videos list.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Persistence.Export.V1
{
    public sealed class V1Student
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public int Age { get; set; }
        /// <summary>
        /// Birthday is nullable, while LastVisit holds DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime? Birthday { get; set; }
        public int BodyType { get; set; }
        public bool Broadband { get; set; }
        public string City { get; set; }
        public int Color { get; set; }
        public string Country { get; set; }
        public bool DefaultColor { get; set; }
        public string Email { get; set; }
        public int Gender { get; set; }
        public string Height { get; set; }
        public string Instructor { get; set; }
        public DateTime LastVisit { get; set; }
        public string LeftHanded { get; set; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Notes2 { get; set; }
        public string Phone { get; set; }
        public string PostalCode { get; set; }
        public int Serial { get; set; }
        public int SmarterId { get; set; }
        public bool SmartPhone { get; set; }
        public string State { get; set; }
        public string Tags { get; set; }
        /// <summary>
        /// Videos has no initializer, so it stays null until a caller or deserializer assigns a
        /// list.
        /// </summary>
        public List<V1Video> Videos { get; set; }
        public int Visits { get; set; }
    }
}
