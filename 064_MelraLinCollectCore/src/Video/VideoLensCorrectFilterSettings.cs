/*
 * Mutable settings form of the lens correction values, with an enabled flag.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoLensCorrectFilterSettings {
	public bool Enabled { get; set; }
	public float K1 { get; set; }
	public float K2 { get; set; }
	public float K3 { get; set; }
	public bool ShowGrid { get; set; }
}
