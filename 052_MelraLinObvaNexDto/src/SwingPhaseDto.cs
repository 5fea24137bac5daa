/*
 * One swing phase placed on a timeline by its start offset and duration.
 */
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class SwingPhaseDto
    {
        public TimeSpan Start { get; set; }

        public TimeSpan Duration { get; set; }

        public DtoSwingPhases SwingPhase { get; set; }
    }
}
