/*
 * Gives UnitValueLeftRightVM two separate new UnitValueDesignVM instances, so it needs no
 * constructor arguments.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	public class UnitValueLeftRightDesignVM : UnitValueLeftRightVM
	{
		public UnitValueLeftRightDesignVM()
			: base( new UnitValueDesignVM(), new UnitValueDesignVM() )
		{

		}
	}
}
