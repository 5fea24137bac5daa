// Stand-in for the PvAPI native functions (device SDK, not served): the image formats the callers name.
namespace MelraLin.Video.PvApi.Interop;

public enum tImageFormat : uint
{
	eFmtMono8,
	eFmtMono16,
	eFmtBayer8,
	eFmtBayer16,
	eFmtRgb24,
	eFmtRgb48,
	eFmtYuv411,
	eFmtYuv422,
	eFmtYuv444,
	eFmtBgr24,
	eFmtRgba32,
	eFmtBgra32
}
