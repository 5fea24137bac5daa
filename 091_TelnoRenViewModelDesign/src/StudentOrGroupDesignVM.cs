/*
 * Represents a sample student entry. The parameterless constructor leaves every property null or
 * false. The five-argument constructor copies the given texts, marks the entry as a student rather
 * than a group, and adds fixed foot length and centre of mass texts.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class StudentOrGroupDesignVM : IStudentOrGroupVM
	{
		public StudentOrGroupDesignVM() { }
		public StudentOrGroupDesignVM(string name, string handednessText, string handicapText, string email, string shortenedName)
		{
			Name = name;
			HandednessText = handednessText;
			HandicapText = handicapText;
			Email = email;
			// These two flags are set as a pair so the entry is a student and not a group.
			IsStudent = true;
			IsGroup = false;
			ShortenedName = shortenedName;
			StudentDetails = new TelnoRen.ViewModel.Interfaces.StudentDetails();
			// These texts are fixed whatever arguments are passed.
			FootLengthText = "24 cm";
			CenterOfMassZText = "28 cm";
		}
		/// <summary>
		/// Never assigned in this class, so both IDs stay null.
		/// </summary>
		public int? StudentID { get; private set; }
		public int? GroupID { get; private set; }
		public string Name { get; }
		public string HandednessText { get; }
		public string HandicapText { get; }
		public string FootLengthText { get; }
		public string CenterOfMassZText { get; }
		public string Email { get; }
		public StudentDetails StudentDetails { get; }
		public bool IsStudent { get; }
		public bool IsGroup { get; }
		public string ShortenedName { get; }
	}
}
