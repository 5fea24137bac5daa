/*
 * Attaches a text description to any code element, as the MediaContainer values use it. Two
 * instances are equal when their Description strings match, so two attributes built from ".avi"
 * are equal, and the hash comes from that same string.
 */
using System;

namespace MelraLin.ObvaNex.Dto.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : Attribute
    {
        /// <summary>
        /// Shared instance built by the parameterless constructor.
        /// </summary>
        public static readonly DescriptionAttribute Default = new DescriptionAttribute();

        public DescriptionAttribute() : this(string.Empty) { }

        public DescriptionAttribute(string description)
        {
            this.DescriptionValue = description;
        }

        /// <summary>
        /// A subclass may override this; Equals and GetHashCode compare through it rather than the
        /// stored DescriptionValue.
        /// </summary>
        public virtual string Description {
            get
            {
                return DescriptionValue;
            }
        }

        protected string DescriptionValue {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            DescriptionAttribute attrib = obj as DescriptionAttribute;

            return ((attrib != null) && attrib.Description == Description);
        }

        public override int GetHashCode()
        {
            return Description.GetHashCode();
        }
    }
}
