/*
 * Holds one index into a COP path, fixed at construction because the field is readonly.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG.COGPathVisual
{
    public class CopFrameData
    {
        public readonly int CurrentCopPathIndex;

        public CopFrameData(int currentCopPathIndex)
        {
            CurrentCopPathIndex = currentCopPathIndex;
        }
    }
}
