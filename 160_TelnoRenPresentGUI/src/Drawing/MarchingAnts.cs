/*
 * Declares the MarchingAnts class, which has no members or behavior.
 */
using System.Windows;
using System.Windows.Interop;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TelnoRen.Present.GUI.Drawing
{
    class MarchingAnts
    {
    }
}
