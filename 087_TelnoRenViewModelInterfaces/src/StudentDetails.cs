using System.Linq;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Student information with readonly status
/// </summary>
public sealed record StudentDetails
{
	/// <summary>
	/// Student first name
	/// </summary>
	public string? FirstName { get; set; }
	
	/// <summary>
	/// Student last name
	/// </summary>
	public string? LastName { get; set; }
	
	/// <summary>
	/// Student birth year
	/// </summary>
	public string? BirthYear { get; set; }
	
	/// <summary>
	/// Student handicap value (decimal only)
	/// </summary>
	public string? Handicap { get; set; }
	
	/// <summary>
	/// Student phone number
	/// </summary>
	public string? Phone { get; set; }
	
	/// <summary>
	/// Student email address
	/// </summary>
	public string? Email { get; set; }
	
	/// <summary>
	/// Student address
	/// </summary>
	public string? Address { get; set; }
	
	/// <summary>
	/// Student address line 2
	/// </summary>
	public string? Address2 { get; set; }
	
	/// <summary>
	/// Student address line 3
	/// </summary>
	public string? Address3 { get; set; }
	
	/// <summary>
	/// Student foot length in millimeters
	/// </summary>
	public int FootLengthMm { get; set; }
	
	/// <summary>
	/// Indicates if student data is read-only (comes from swingStation)
	/// </summary>
	public bool IsReadOnly { get; set; } = false;
}
