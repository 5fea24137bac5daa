/*
 * Six markers: A1 to A3 are 0 to 2 and B1 to B3 are 3 to 5.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum MarkerEnum
{
    A1 = 0,
    A2,
    A3,
    B1,
    B2,
    B3,

}
