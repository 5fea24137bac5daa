/*
 * Contract for clock checks, SNTP refreshes and recording a verified time.
 */
using System;

namespace TelnoRen.Licensing;

public interface ILicenseTimeHelper
{
	SmartTime GetSmartTime();
	void UpdateFromSntpServersAsync();
	void UpdateVerifiedTime(DateTime value);
}
