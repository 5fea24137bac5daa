/*
 * Maps a club record to the Club table; only the key, Type and Name are persisted.
 */
using System.Text;
using Castle.ActiveRecord;
using MelraLin.DomainModel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Entities
{
    [ActiveRecord("Club", Lazy = true)]
    public class Club : EntityBaseClass
    {
        public Club()
        {
        }

        public Club(ClubTypeEnum type, string name)
            : this()
        {
            Type = type;
            Name = name;
        }

        [PrimaryKey(PrimaryKeyType.Identity, "ClubID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        /// <summary>
        /// Returns an unsaved driver club named Default whose id is still 0; it gets a key only
        /// once the caller saves it.
        /// </summary>
        public static Club CreateDefaultClub()
        {
            return new Club
            {
                Type = ClubTypeEnum.DriverClubs,
                Name = "Default"
            };
        }

        [Property]
        public virtual ClubTypeEnum Type { get; set; }

        [Property]
        public virtual string Name { get; set; }

        /// <summary>
        /// Lists Type and Name only; the id is left out.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(" --- Club object ---");
            sb.AppendLine($"Type: {Type}");
            sb.AppendLine($"Name: {Name}");

            return sb.ToString();
        }
    }
}
