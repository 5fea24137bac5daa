/*
 * A job's id, state, pass-through text and its created, submitted and updated times, under
 * lowercase snake_case names.
 */
using System;

namespace MelraLin.ObvaNex.Dto.Zencoder
{
    public class NotificationJob
    {
        public DateTime created_at { get; set; }

        public string pass_through { get; set; }

        public DateTime updated_at { get; set; }

        public DateTime submitted_at { get; set; }

        public int id { get; set; }

        public string state { get; set; }
    }
}
