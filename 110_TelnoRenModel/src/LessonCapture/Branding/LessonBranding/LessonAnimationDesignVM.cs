/*
 * Fixed sample data for the lesson branding animation, usable without real settings. Every text
 * field is filled, so every Has flag is true, and each flag uses the same whitespace rule as
 * LessonAnimationVM.
 */
using System;
using System.Windows.Media.Imaging;

namespace TelnoRen.Model.LessonCapture.Branding.LessonBranding
{
    public class LessonAnimationDesignVM : ILessonAnimationVM
    {
        public LessonAnimationDesignVM()
        {
            Name = "Northside Coaching Studio";
            ContactInfo = "www.northside-coaching.example";
            ContactInfo2 = "contact@northside-coaching.example";
            ContactInfo3 = "+00 000 00 000";

            Image = new BitmapImage()
            {
                UriSource = new Uri(@"http://www.northside-coaching.example/images/logo.png")
            };
            // Next(100) returns 0 to 99, and 50 of those are even, so the image is shown on about
            // half of all constructions.
            ImageVisible = new Random().Next(100) % 2 == 0;
        }

        public string Name
        {
            get;
            set;
        }

        public string ContactInfo
        {
            get;
            set;
        }

        public string ContactInfo2
        {
            get;
            set;
        }

        public string ContactInfo3
        {
            get;
            set;
        }

        public bool HasName
        {
            // Null, empty and whitespace-only text all count as absent; for example, a name of
            // three spaces gives false.
            get { return !string.IsNullOrWhiteSpace(Name); }
        }

        public bool HasContactInfo
        {
            get { return !string.IsNullOrWhiteSpace(ContactInfo); }
        }

        public bool HasContactInfo2
        {
            get { return !string.IsNullOrWhiteSpace(ContactInfo2); }
        }

        public bool HasContactInfo3
        {
            get { return !string.IsNullOrWhiteSpace(ContactInfo3); }
        }

        public BitmapImage Image
        {
            get;
            set;
        }

        public bool ImageVisible
        {
            get;
            set;
        }
    }
}
