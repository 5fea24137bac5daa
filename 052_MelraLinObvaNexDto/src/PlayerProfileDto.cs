/*
 * Public profile of a player: names, country flag image, birth date, body measures, description,
 * social links and two thumbnail lists.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Dto
{
    public class PlayerProfileDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CountryFlagImageUrl { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset birth date reads as DateTime.MinValue.
        /// </summary>
        public DateTime BirthDate { get; set; }
        /// <summary>
        /// Height and Weight default to 0 when unset, and no unit is fixed here.
        /// </summary>
        public double Height { get; set; }
        public double Weight { get; set; }
        public string Description { get; set; }
        public string TwitterFeedUrl { get; set; }
        public string FacebookPageUrl { get; set; }
        public string InstagramUrl { get; set; }
        public List<ThumbnailDto> ProfilePictureThumbnails { get; set; }
        public List<ThumbnailDto> FanArtThumbnails { get; set; }
    }
}
