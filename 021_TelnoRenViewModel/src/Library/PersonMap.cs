/*
 * CsvHelper mapping for Student records in which each column falls back to a single-space default,
 * except LeftHanded, which maps IsLeftHanded and defaults to false.
 */
using CsvHelper.Configuration;
using MelraLin.MotionCatalyst.DomainModel.Entities;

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
