/*
 * Maps Student members to CSV columns for CsvHelper, using member names except IsLeftHanded, which
 * uses a LeftHanded column. Empty fields default to a single space, or to false for LeftHanded.
 */
using CsvHelper.Configuration;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;

namespace TelnoRen.ViewModel.Library;

public sealed class PersonMap : ClassMap<Student>
{
    public PersonMap()
    {
        Map(m => m.FirstName, true).Default(" ");
        Map(m => m.LastName, true).Default(" ");
        Map(m => m.Email, true).Default(" ");
        Map(m => m.Address, true).Default(" ");
        Map(m => m.Address2, true).Default(" ");
        Map(m => m.Handicap, true).Default(" ");
        Map(m => m.Phone, true).Default(" ");
        Map(m => m.IsLeftHanded, true).Name("LeftHanded").Default("false");
    }
}
