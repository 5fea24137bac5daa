/*
 * Names a point in a recording, and its time is stored and serialized only as TimeTicks.
 */
using MelraLin.ObvaNex.Dto.Enums;
using Newtonsoft.Json;
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class BookmarkDto
    {
        public string Name { get; set; }
        public int RecordingId { get; set; }

        /// <summary>
        /// Ignored by JSON and computed from TimeTicks; for example 1.5 seconds maps to 15,000,000
        /// ticks and back.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Time
        {
            get { return TimeSpan.FromTicks(TimeTicks); }
            set { TimeTicks = value.Ticks; }
        }

        public BookmarkTimeSource TimeSource { get; set; }
        public long TimeTicks { get; set; }
        public string TypeId { get; set; }
        public string Uuid { get; set; }
    }
}
