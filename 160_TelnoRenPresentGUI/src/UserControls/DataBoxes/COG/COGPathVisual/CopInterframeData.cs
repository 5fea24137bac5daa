/*
 * Pairs a list of COGPointSample items with a start and an end index. The list reference is
 * readonly, but both indices can be changed after construction. The constructor stores the list
 * reference as given and does no range checking.
 */
using System.Collections.Generic;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG.COGPathVisual
{
    public class CopInterframeData
    {
        public readonly IList<COGPointSample> CopPath;
        public int CopPathStartIndex;
        public int CopPathEndIndex;

        public CopInterframeData(IList<COGPointSample> copPath, int copPathStartIndex, int copPathEndIndex)
        {
            CopPath = copPath;
            CopPathStartIndex = copPathStartIndex;
            CopPathEndIndex = copPathEndIndex;
        }
    }
}
