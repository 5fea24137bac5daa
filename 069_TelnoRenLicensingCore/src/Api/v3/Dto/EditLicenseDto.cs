/*
 * Same shape as LicenseDto; it serves as the PUT body for ApiClient.UpdateLicense.
 */
namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class EditLicenseDto : LicenseDto
    {
    }
}
