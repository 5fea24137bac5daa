/*
 * Gives fixed centre-of-pressure data: an area of 98 by 50 cm, with the left foot at (25, 25) cm
 * and the right at (75, 15) cm. Updated is never raised.
 */
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System;
using UnitsNet;

namespace TelnoRen.ViewModel.Design.DataBoxes
{
  public class CopPerFootDesignVM : ICopPerFootVM
  {
    public CopPerFootDesignVM()
    {
      Dimensions = Length2d.FromCentimeters(98, 50);
      LeftFootCop = Length2d.FromCentimeters(25, 25);
      RightFootCop = Length2d.FromCentimeters(75, 15);
    }

    public event Action Updated;

    public Length2d Dimensions { get; }

    public Length2d? LeftFootCop { get; }

    public Length2d? RightFootCop { get; }
  }
}
