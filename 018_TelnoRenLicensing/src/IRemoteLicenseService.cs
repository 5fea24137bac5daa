/*
 * Declares an asynchronous remote check of an encrypted license, with a flag for beta versions.
 */
using System.Threading.Tasks;
using TelnoRen.Licensing.Core.Infralution;

namespace TelnoRen.Licensing;

public interface IRemoteLicenseService
{
    Task<ValidateLicenseRemoteResult> ValidateLicenseRemote(EncryptedLicense license, bool includeBetaVersions);
}
