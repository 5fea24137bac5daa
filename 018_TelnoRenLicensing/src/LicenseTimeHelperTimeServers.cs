using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Utilities;
using TelnoRen.Utilities.Crypto;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Licensing;

public class LicenseTimeHelperTimeServers : ILicenseTimeHelper
{
	private readonly string[] _timeServers =
		[
		 "time.nist.gov",
		 "time-nw.nist.gov",
		 "time-a.nist.gov",
		 "time-b.nist.gov",
		 "time-a.timefreq.bldrdoc.gov",
		 "time-b.timefreq.bldrdoc.gov",
		 "time-c.timefreq.bldrdoc.gov",
		 "utcnist.colorado.edu",
	];

	private readonly IAppRegistryService _registry;

	public LicenseTimeHelperTimeServers(IAppRegistryService registry)
	{
		_registry = registry ?? throw new ArgumentNullException(nameof(registry));
	}

	/// <summary>
	/// AES key for the stored time. If it changes, earlier stored values no longer decrypt, and the
	/// getter logs this and treats it as no saved time.
	/// </summary>
	private const string SecretKey = "<secret-key>";

	/// <summary>
	/// The value is an encrypted FILETIME kept in the registry. Reads return null when it is
	/// absent, versioned or unreadable. Setting null deletes it. Errors are logged and never
	/// thrown.
	/// </summary>
	private DateTime? SavedVerifiedTime
	{
		get
		{
			string? storedValue;
			try
			{
				// Lock _registry because concurrent accesses to it - even read ones - aren't guaranteed thread-safe.
				lock (_registry)
				{
					storedValue = _registry.LastVerifiedTime.TryGetValue();
				}

				if (string.IsNullOrWhiteSpace(storedValue))
				{
					return null;
				}

				if (HasVersionPrefix(storedValue))
				{
					// Written in a versioned format this version can't read.
					Log.Licensing.Warn("Stored time uses a versioned format this version cannot read, most likely written by a newer version. Ignoring it.");
					return null;
				}

				// This reverses the setter: decrypt, parse as long, then read as a UTC FILETIME. A
				// decrypt or parse failure goes to the catch and yields null.
				return DateTime.FromFileTimeUtc(
					long.Parse(AESCrypto.DecryptStringAES(storedValue, SecretKey)));
			}
			catch (Exception ex)
			{
				Log.Licensing.Error(ex, "Failed to read stored time.");
			}

			return null;
		}

		set
		{
			if (value != null)
			{
				try
				{
					// Store as plain FILETIME.
					long fileTimeUtc = value.Value.ToFileTimeUtc();
					string encryptedValue = AESCrypto.EncryptStringAES(fileTimeUtc.ToString(), SecretKey);

					// Lock _registry because concurrent accesses to it - even read ones - aren't guaranteed thread-safe.
					lock (_registry)
					{
						_registry.LastVerifiedTime.SetValue(encryptedValue);
					}
				}
				catch (Exception ex)
				{
					Log.Licensing.Error(ex, "Error storing value.");
				}

				return;
			}

			try
			{
				// Lock _registry because concurrent accesses to it - even read ones - aren't guaranteed thread-safe.
				lock (_registry)
				{
					_registry.LastVerifiedTime.DeleteValue();
				}
			}
			catch (Exception ex)
			{
				Log.Licensing.Error(ex, "Failed to delete stored value.");
			}
		}
	}

	// The encrypted value never contains ':', so a "v<digits>:" prefix marks a versioned format.
	private static bool HasVersionPrefix(string storedValue)
	{
		// Accept any version number made of digits.
		int colon = storedValue.IndexOf(':');
		// colon > 1 requires at least one digit between 'v' and ':'. For example, "v2:..." matches
		// but "v:..." does not.
		return colon > 1
			&& storedValue[0] == VersionPrefixChar
			&& !storedValue.AsSpan(1, colon - 1).ContainsAnyExceptInRange('0', '9');
	}

	public void UpdateFromSntpServersAsync()
	{
		// Fire-and-forget: this returns before the query runs. A failure is only logged, and the
		// saved time then stays unchanged.
		Task.Run(
			async () =>
			{
				SntpClient client = new SntpClient(_timeServers);

				DateTimeOffset offset = await client.GetTimeAsync();

				Log.Licensing.Info($"Updating verified time to [{offset}].");
				UpdateVerifiedTime(offset.UtcDateTime);
			})
		 .ForgetAsync(e =>
		 {
			 Log.General.Warn(e, "Failed to get SNTP time, can't update verified time.");
		 });
	}

	public SmartTime GetSmartTime()
	{
		DateTime laptopUtcNow = DateTime.UtcNow;
		DateTime? savedVerifiedTime = SavedVerifiedTime;

		if (savedVerifiedTime is not null)
		{
			// Now we check against last verified time and if it's more than 48 hours ahead then something weird is going on.
			DateTime proposedTime = laptopUtcNow + TimeSpan.FromDays(2);

			// The comparison is strict. Clock at 10:00 on day 1 and saved time at 10:01 on day 3
			// is flagged. Exactly 48 hours ahead still counts as correct.
			if (proposedTime < savedVerifiedTime)
			{
				Log.Licensing.Warn($"Clock tampering detection. Saved time [{savedVerifiedTime}] is more than 48 hours ahead of current Windows time [{laptopUtcNow}].");
				return new SmartTime(false, laptopUtcNow, savedVerifiedTime.Value);
			}

			Log.Licensing.Trace($"Windows time [{laptopUtcNow}] is OK.");
			return new SmartTime(true, laptopUtcNow, savedVerifiedTime.Value);
		}

		Log.Licensing.Warn($"No saved time, using Windows time [{laptopUtcNow}].");
		// With no saved time there is no reference point, so the clock is accepted as correct.
		return new SmartTime(true, laptopUtcNow, null);
	}

	// Leading character of a versioned stored value.
	private const char VersionPrefixChar = 'v';

	public void UpdateVerifiedTime(DateTime value)
	{
		Log.Licensing.Debug($"Updating to [{value}].");

		// This overwrites without comparing, so a later call can move the saved time backwards.
		SavedVerifiedTime = value;
	}
}
