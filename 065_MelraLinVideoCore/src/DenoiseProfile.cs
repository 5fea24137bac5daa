/*
 * Custom is pinned to 99, so Safe, Medium, High and CleanBayer take 100 to 103.
 */
namespace MelraLin.Video.Core;

public enum DenoiseProfile
{
	Light,
	Balanced,
	Strong,
	MocapOptimized,
	Custom = 99,
	Safe,
	Medium,
	High,
	CleanBayer,
}
