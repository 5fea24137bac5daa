/*
 * Declares the licensing API calls. It can list a user's licences, create a licence (blocking or
 * awaitable), fetch one licence by id, and update one from an edit request.
 */
using TelnoRen.Licensing.Core.Api.v3.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelnoRen.Licensing.Core.Api
{
    public interface IApiClient
    {        
        Task<IEnumerable<LicenseDto>> GetAllUserLicenses(int userId);

        CreateLicenseResultDto CreateLicense(CreateLicenseDto requestDto);
        Task<CreateLicenseResultDto> CreateLicenseAsync(CreateLicenseDto requestDto);

        Task<LicenseDto> GetLicense(long licenseId);

        Task<bool> UpdateLicense(EditLicenseDto license);
         
    }
}
