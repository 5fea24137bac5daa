/*
 * Maps the Facility table: an identity key, eight contact text columns and a lazily loaded set of
 * instructors. The contact setters go through the base class's SetValue instead of writing the
 * field directly.
 */
using System;
using Castle.ActiveRecord;
using TelnoRen.Model.Interfaces;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Persistence.ActiveRecord.EntityBase;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("Facility", Lazy = true)]
    public class Facility : EntityBaseClass<Facility>, IFacility
    {
        #region Private member properties
        private string _facilityOwnerName;
        private string _adress1;
        private string _adress2;
        private string _adress3;
        private string _email;
        private string _phone;
        private string _fax;
        private string _website;

        /// <summary>
        /// Not initialized here, so Instructors stays null on a new Facility until something
        /// assigns a collection.
        /// </summary>
        private IListCollection<IInstructor> _instructors;
        #endregion

        #region Database properties

        /// <summary>
        /// Identity key: the database assigns FacilityID on insert, so id holds its default value
        /// before the first save.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Identity, "FacilityID")]
        public virtual int id
        {
            get;
            set;
        }
        [Property]
        public virtual string FacilityOwnerName { get { return _facilityOwnerName; } set { SetValue(ref _facilityOwnerName, value); } }

        [Property]
        public virtual string Address1 { get { return _adress1; } set { SetValue(ref _adress1, value); } }

        [Property]
        public virtual string Address2 { get { return _adress2; } set { SetValue(ref _adress2, value); } }

        [Property]
        public virtual string Address3 { get { return _adress3; } set { SetValue(ref _adress3, value); } }

        [Property]
        public virtual string Phone { get { return _phone; } set { SetValue(ref _phone, value); } }

        [Property]
        public virtual string Fax { get { return _fax; } set { SetValue(ref _fax, value); } }

        [Property]
        public virtual string Email { get { return _email; } set { SetValue(ref _email, value); } }

        [Property]
        public virtual string Website { get { return _website; } set { SetValue(ref _website, value); } }
        #endregion

        #region Navigation properties
        /// <summary>
        /// Instructors are linked through the FaciltyInstructor table by its Facility column, with
        /// set semantics, so an instructor appears at most once. AllDeleteOrphan deletes an
        /// instructor that is removed from the set, and deleting the facility deletes its
        /// instructors. The set loads on first access.
        /// </summary>
        [HasMany(typeof(Instructor),
            Table="FaciltyInstructor",
            ColumnKey = "Facility",
            CollectionType = typeof(ListCollectionFactory<IInstructor>),
            Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
            RelationType = RelationType.Set,
            Lazy = true)]
        public virtual IListCollection<IInstructor> Instructors
        {
            get
            {
                return _instructors;
            }
            set { _instructors = value; }
        }
        #endregion
    }
}
