/*
 * Contact details of a facility, all held as settable strings, with address text split across
 * three separate lines.
 */
namespace TelnoRen.Model.Interfaces
{
    public interface IFacility
    {
        string FacilityOwnerName { get; set; }

        string Address1 { get; set; }

        string Address2 { get; set; }

        string Address3 { get; set; }

        string Phone { get; set; }

        string Fax { get; set; }

        string Email { get; set; }

        string Website { get; set; }
    }

}
