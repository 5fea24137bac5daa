/*
 * Direct3D 9 device creation flags, combined with bitwise OR and stored in
 * D3DDEVICE_CREATION_PARAMETERS.BehaviorFlags. For example, MultiThreaded combined with
 * HardwareVertexProcessing gives 0x44.
 */
using System;
using MediaFoundation.Misc;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    [UnmanagedName("D3DCREATE_* defines"), Flags]
    public enum D3DCREATE : int
    {
        FPU_PRESERVE = 0x00000002,
        MultiThreaded = 0x00000004,

        /// <summary>
        /// The three vertex processing options use separate bits, 0x20, 0x40 and 0x80.
        /// </summary>
        PureDevice = 0x00000010,
        SoftwareVertexProcessing = 0x00000020,
        HardwareVertexProcessing = 0x00000040,
        MixedVertexProcessing = 0x00000080,

        DisableDriverManagement = 0x00000100,
        AdapterGroupDevice = 0x00000200,

        DisableDriverManagementEx = 0x00000400,

        NoWindowChanges = 0x00000800,

        DisablePSGPThreading = 0x00002000,
        EnablePresentStats = 0x00004000,
        DisablePrintScreen = 0x00008000,
        ScreenSaver = 0x10000000,
    }
}
