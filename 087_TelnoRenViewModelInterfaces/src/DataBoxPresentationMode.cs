/*
 * Bit flags, so Live | Playback (value 3) marks something as usable in both modes.
 */
using System;
using MelraLin.Collect.Core;

namespace TelnoRen.ViewModel.Interfaces
{
    [Flags]
    public enum DataBoxPresentationMode
    {
        Live = 1,
        Playback = 2
    }
}
