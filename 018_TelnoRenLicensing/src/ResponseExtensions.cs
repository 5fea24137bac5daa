/*
 * Maps a response's verification code to a status: below 100 remote error, 100 to 199 valid,
 * otherwise invalid.
 */
using TelnoRen.Licensing.Core.Api.v2.Dto;

namespace TelnoRen.Licensing;

public static class ResponseExtensions
{
	public static LicenseStatus GetLicenseStatus(this Response r)
	{
		var vc = r.License.VerificationCode;

		return vc switch
		{
			< 100 => LicenseStatus.RemoteError,
			< 200 => LicenseStatus.LicenseValid,
			_ => LicenseStatus.LicenseInvalid
		};
	}
}
