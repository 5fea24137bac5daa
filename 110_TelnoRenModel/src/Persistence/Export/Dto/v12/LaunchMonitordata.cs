/*
 * XML container for one shot's launch-monitor record: the device type enum from the collect
 * library, two path strings, and four nested objects for landing and launch figures.
 */
using System.Xml.Serialization;
using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "LaunchMonitordata")]
	public class LaunchMonitordata
	{
		/// <summary>
		/// XmlSerializer writes enum members by name, so a file naming a member that no longer
		/// exists fails to load.
		/// </summary>
		[XmlElement(ElementName = "LaunchMonitorType")]
		public LaunchMonitorType LaunchMonitorType
		{
			get;
			set;
		}

		/// <summary>
		/// A null string or nested object is left out of the XML and comes back null when read.
		/// </summary>
		[XmlElement(ElementName = "BallTrajectoryFilePath")]
		public string BallTrajectoryFilePath
		{
			get;
			set;
		}

		[XmlElement(ElementName = "ClubTrajectoryFilePath")]
		public string ClubTrajectoryFilePath
		{
			get;
			set;
		}

		[XmlElement(ElementName = "LandingFlatImpact")]
		public LandingFlatImpact LandingFlatImpact
		{
			get;
			set;
		}

		[XmlElement(ElementName = "LandingLastMeasured")]
		public LandingLastMeasured LandingLastMeasured
		{
			get;
			set;
		}

		[XmlElement(ElementName = "LandingTotal")]
		public LandingTotal LandingTotal
		{
			get;
			set;
		}

		[XmlElement(ElementName = "LaunchData")]
		public LaunchData LaunchData
		{
			get;
			set;
		}
	}
}
