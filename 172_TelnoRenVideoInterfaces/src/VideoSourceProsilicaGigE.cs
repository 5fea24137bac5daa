/*
 * Describes a Prosilica GigE camera as a VideoSource with its own empty settings object, created
 * by either constructor.
 */
namespace TelnoRen.Video.Interfaces
{
    public class VideoSourceProsilicaGigE : VideoSource
    {
		public VideoSourceProsilicaGigE()
		{
			Type = VideoSourceType.ProsilicaGigE;
			SettingsProsilicaGigE = new VideoSourceSettingsProsilicaGigE();
		}

		public VideoSourceProsilicaGigE(string toString, string s) : base(VideoSourceType.ProsilicaGigE, toString, s)
		{
			// Set after the base call, so the new source reports ProsilicaGigE.
			Type = VideoSourceType.ProsilicaGigE;
			SettingsProsilicaGigE = new VideoSourceSettingsProsilicaGigE();
		}

        public VideoSourceSettingsProsilicaGigE SettingsProsilicaGigE { get; set; }
    }
}
