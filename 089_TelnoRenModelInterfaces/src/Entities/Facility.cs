/*
 * Castle ActiveRecord mapping for the Facility table. It holds contact details as plain columns
 * and owns a lazily loaded set of instructors.
 */
using Castle.ActiveRecord;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Entities
{
    /// <summary>
    /// With Lazy = true, instances may be proxies, which is why every mapped member is virtual.
    /// </summary>
    [ActiveRecord("Facility", Lazy = true)]
    public class Facility : EntityBaseClass
    {

        // Normal properties
        [Property]
        public virtual string Address1 { get; set; }
        [Property]
        public virtual string Address2 { get; set; }
        [Property]
        public virtual string Address3 { get; set; }
        [Property]
        public virtual string Email { get; set; }
        [Property]
        public virtual string FacilityOwnerName { get; set; }
        [Property]
        public virtual string Fax { get; set; }

        [Property]
        public virtual string Phone { get; set; }
        [Property]
        public virtual string Website { get; set; }


        // Instructors
        [HasMany(typeof(Instructor), ColumnKey = "Facility", RelationType = RelationType.Set, Cascade = ManyRelationCascadeEnum.Delete, Lazy = true, Inverse = true, Table = "FaciltyInstructor")]
        public virtual ICollection<Instructor> Instructors { get; private set; } = new List<Instructor>();

        // Primary key
        [PrimaryKey(PrimaryKeyType.Identity, "FacilityID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }
    }
}
