/*
 * Fills a student dialog with constant sample values for the designer. Most properties return a
 * fixed value, and their setters do nothing, so bound edits never stick. BirthDate, Address3 and
 * IsVisible are the only settable stored values. All option and column flags return true so every
 * section appears. The lifecycle methods are empty, and nothing in the class raises the three
 * events.
 */
using System;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class StudentDialogDesignVM : IStudentDialogVM
	{
		public event Action CloseDialog;
		public event Action DialogLoaded;
		public event Action DialogUnloaded;
		public ICommand CloseDialogCommand { get; }
		public ICommand ToggleVisibleCommand { get; }
		public void NotifyDialogLoaded(bool loaded)
		{
		}
		public bool IsDialogLoaded { get; }
		public bool IsVisible { get; set; }
		public bool HideOnClose { get; }
		public void RaiseCloseDialog()
		{
		}
		public void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		public ICommand SaveCommand { get; }
		public ICommand CancelCommand { get; }
		/// <summary>
		/// The empty setter discards input, and the getter keeps returning the constant; the same
		/// pattern repeats in the editable fields below.
		/// </summary>
		public string Firstname
		{
			get
			{
				return "Richard";
			}
			set { }
		}
		public string Lastname
		{
			get
			{
				return "Feynman";
			}
			set { }
		}
		public string Email
		{
			get
			{
				return "student@mail.example";
			}
			set { }
		}
		/// <summary>
		/// An auto-property, unlike its neighbours, so it starts as null and keeps whatever is
		/// assigned.
		/// </summary>
		public string BirthDate { get; set; }
		public string Phone
		{
			get
			{
				return "555 555 555";
			}
			set { }
		}
		public string Address1
		{
			get
			{
				return "Oak Ridge";
			}
			set { }
		}
		public string Address2
		{
			get
			{
				return "Tennessee, U.S";
			}
			set { }
		}
		public string Address3 { get; set; }
		public string Handicap
		{
			get
			{
				return "120";
			}
			set { }
		}
		public bool LeftHanded
		{
			get
			{
				return true;
			}
			set { }
		}
		/// <summary>
		/// This and the next four flags are constant true, so the handicap, handedness, centre of
		/// mass, foot length and user info sections all show.
		/// </summary>
		public bool ShowHandicapOption
		{
			get
			{
				return true;
			}
		}
		public bool ShowHandednessOption
		{
			get
			{
				return true;
			}
		}
		public bool ShowCenterOfMassOption
		{
			get
			{
				return true;
			}
		}
		public bool ShowFootLengthOption
		{
			get
			{
				return true;
			}
		}
		public bool ShowUserInfoColumn
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// The value carries no unit itself; the label below states inches.
		/// </summary>
		public double FootLength
		{
			get
			{
				return 23.12;
			}
			set { }
		}
		public string FootLengthText
		{
			get
			{
				return "Foot Length (in)";
			}
		}
		/// <summary>
		/// Sample coordinates for the three axes, each labelled in inches by its matching Text
		/// property.
		/// </summary>
		public double CenterOfMassX
		{
			get
			{
				return 12.3;
			}
			set { }
		}
		public double CenterOfMassY
		{
			get
			{
				return 45.6;
			}
			set { }
		}
		public double CenterOfMassZ
		{
			get
			{
				return 78.9;
			}
			set { }
		}
		public string CenterOfMassXText
		{
			get
			{
				return "X axis (in)";
			}
		}
		public string CenterOfMassYText
		{
			get
			{
				return "Y axis (in)";
			}
		}
		public string CenterOfMassZText
		{
			get
			{
				return "Z axis (in)";
			}
		}

		public StudentDialogDesignVM()
		{

		}
	}
}
