/*
 * Design-time student screen with no constructor. Both controls are null, CaptureProgress is zero,
 * and State holds the enum's default. ShowVideoImage stays false because nothing sets it.
 */
using System.Windows;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class StudentScreenDesignVM : IStudentScreenVM
	{
		#region IStudentScreenVM Implementation

		public FrameworkElement VideoImageControl { get; set; }

        public double CaptureProgress { get; set; }

        public StudentScreenStateEnum State { get; set; }

            public FrameworkElement DrawingControl { get; set; }

		public bool ShowVideoImage { get; private set; }

		#endregion
	}
}
