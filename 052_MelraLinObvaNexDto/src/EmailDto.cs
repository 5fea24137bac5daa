/*
 * Holds one email address with a type label; both are null when built with the empty constructor.
 */
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class EmailDto
    {
        public EmailDto()
        {
        }

        public EmailDto(string address, string type)
        {
            Address = address;
            Type = type;
        }

        public string Address { get; set; }
        public string Type { get; set; }
    }
}
