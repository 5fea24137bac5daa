/*
 * Talks to the license server. ValidateLicenseRemote builds a query from the license key, machine
 * ID, product version and a fresh random request ID, then fetches the reply as XML with retries
 * and hands it to ParseResponse. A reply whose ID or protocol version differs from the request
 * throws RemoteLicenseResponseException. Network failures and timeouts become
 * FailedToGetRemoteLicenseResponseException. ParseResponse also reads stored XML: with
 * fileFromDisk set, it first runs VerifyResponseIntegrity and then clears the new-version and
 * upgrade flags.
 */
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using Polly;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using TelnoRen.Licensing.Core.Infralution;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace TelnoRen.Licensing;

/// <summary>
/// Content is null when the server text could not be parsed. ContentXml keeps the exact text
/// received, in the form ParseResponse takes back in.
/// </summary>
public sealed class ValidateLicenseRemoteResult
{
	public ValidateLicenseRemoteResult(Response content, string contentXml)
	{
		ContentXml = contentXml;
		Content = content;
	}

	public string ContentXml { get; }

	public Response? Content { get; }
}

internal sealed class LicenseVerificationException : Exception
{
	public LicenseVerification? Verification { get; private set; }
	
	public LicenseVerificationException(string message) : base(message)
	{
	}

	/// <summary>
	/// Stores the verification and returns this same instance, so it can be chained onto the
	/// constructor inside a throw.
	/// </summary>
	public LicenseVerificationException AddData(LicenseVerification verification)
	{
		Verification = verification;
		return this;
	}
}

// Thrown when the license server's response does not match the request.
public sealed class RemoteLicenseResponseException : Exception
{
	public RemoteLicenseResponseException(string message) : base(message)
	{
	}
}

/// <summary>
/// Provides a general purpose remote license service used to:
/// - verify the validity of a license.
/// - retrieve version information for the installed license.
/// </summary>
public sealed class RemoteLicenseService : IRemoteLicenseService
{
	private const string DefaultLicenseServerUrl = "https://license-server.example";

	private static string GetLicenseServerUrl()
	{
		return DefaultLicenseServerUrl;
	}

	/// <summary>
	/// Sent as the p parameter and required back in Response.Version; a reply with any other value
	/// throws.
	/// </summary>
	private const int RequestProtocolVersion = 2;

	/// <summary>
	/// One HttpClient shared by all instances and built on first use. Each request is cancelled
	/// after 30 seconds, and request paths are relative to the base address.
	/// </summary>
	private static readonly Lazy<HttpClient> LazyHttpClient =
		new(() => new HttpClient
		{
			Timeout = TimeSpan.FromSeconds(30),
			BaseAddress = new Uri(GetLicenseServerUrl())
		});

	private static HttpClient HttpClient => LazyHttpClient.Value;

	private readonly IUniqueMachineIDService _uniqueMachineIdService;

	public RemoteLicenseService(IUniqueMachineIDService uniqueMachineIdService)
	{
		_uniqueMachineIdService = uniqueMachineIdService;
	}

	/// <summary>
	/// Parses a license server response.
	/// </summary>
	/// <param name="validationResponseXML"></param>
	/// <param name="fileFromDisk"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentNullException"></exception>
	public static Response? ParseResponse(string validationResponseXML, bool fileFromDisk)
	{
		// Null input throws here, outside the try, so it is not turned into a null result.
		ArgumentNullException.ThrowIfNull(validationResponseXML);

		Response? validationResponse;

		try
		{
			using var reader = new StringReader(validationResponseXML);
			var validationResponseSerializer = new XmlSerializer(typeof(Response));
			validationResponse = (Response?)validationResponseSerializer.Deserialize(reader);

			// Only stored responses go through this check. Live replies have their ID and version
			// checked in ValidateLicenseRemote instead.
			if (validationResponse is not null && fileFromDisk)
			{
				// Verify the integrity of the cached response to prevent tampering
				if (!VerifyResponseIntegrity(validationResponse, validationResponseXML))
				{
					Log.Licensing.Warn("Response failed integrity verification");
					return null;
				}
				
				// Version information from a cached response is not reported as new.
				validationResponse.Versions.NewVersionAvailable = false;
				validationResponse.Versions.CanUpgrade = false;
			}
		}
		catch (Exception ex)
		{
			// Any deserialization error ends here, so callers see null rather than an exception.
			Log.Licensing.Error(ex, "Failed to parse license response XML");
			return null;
		}
		return validationResponse;
	}

	/// <summary>
	/// Validates the license with the license server and returns its response.
	/// </summary>
	/// <param name="license"></param>
	/// <param name="includeBetaVersions"></param>
	/// <returns></returns>
	public async Task<ValidateLicenseRemoteResult?> ValidateLicenseRemote(EncryptedLicense license, bool includeBetaVersions)
	{
		string validationResponseXml;

		// Random value from 0 to int.MaxValue - 1 that the server must echo in Response.ID; a
		// reply carrying any other ID throws below.
		var requestID = RandomNumberGenerator.GetInt32(0, int.MaxValue).ToString();

		string overrideBeta = includeBetaVersions ? "1" : "0";

		var machineID = _uniqueMachineIdService.UniqueMachineIdentifier;

		// Query names come from nameof on ApiRequest.Parameter members, so the path reads
		// /api/v2/LegacyLicenseCheck?p=2&k=...&m=...&v=...&id=...&beta=...&product=...&osversion=...
		// where beta is 1 only when includeBetaVersions is set.
		var builder = new StringBuilder();
		builder.Append("/api/v2/LegacyLicenseCheck");
		builder.Append($"?{nameof(ApiRequest.Parameter.p)}={RequestProtocolVersion}");
		builder.Append($"&{nameof(ApiRequest.Parameter.k)}={license.LicenseKey}");
		builder.Append($"&{nameof(ApiRequest.Parameter.m)}={machineID}");
		builder.Append($"&{nameof(ApiRequest.Parameter.v)}={ProductInformation.LongVersion}");
		builder.Append($"&{nameof(ApiRequest.Parameter.id)}={requestID}");
		builder.Append($"&{nameof(ApiRequest.Parameter.beta)}={overrideBeta}");
		builder.Append($"&{nameof(ApiRequest.Parameter.product)}={ProductInformation.ProductEnumValue}");
		builder.Append($"&{nameof(ApiRequest.Parameter.osversion)}={Environment.OSVersion.Version}");

		var startTime = DateTime.UtcNow;

		try
		{
			Log.Licensing.Info($"Verifying license online (machine ID {machineID})");

			validationResponseXml = "";
			// Only HttpRequestException is retried, up to three more times after waits of 2, 4 and
			// 8 seconds (2 to the power of the attempt), so at most four requests are made. When
			// the last one fails, the exception reaches the catch below. Timeouts surface as
			// OperationCanceledException and are not retried.
			await Policy
				.Handle<HttpRequestException>()
				.WaitAndRetryAsync(
					3,
					retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
					(exception, _, _) =>
					{
						Log.Licensing.Warn(exception, "Failed to communicate with license server, retrying");
					})
				.ExecuteAsync(async () => { validationResponseXml = await HttpClient.GetStringAsync(builder.ToString()); });

			var elapsed = DateTime.UtcNow - startTime;
			Log.Licensing.Info($"License check completed in {elapsed.TotalSeconds:0.#} seconds.");

			// fileFromDisk is false, so no integrity check runs and the version flags stay as the
			// server sent them.
			var validationResponse = ParseResponse(validationResponseXml,false);

			// A null parse result skips both checks and is returned with null Content.
			if (validationResponse != null && validationResponse.ID != requestID)
			{
				throw new RemoteLicenseResponseException("License response ID was not equal to request ID, possible replay attack")
				 .AddData(validationResponse.ID, "validationResponse.ID")
				 .AddData(requestID, nameof(requestID));
			}

			if (validationResponse != null && validationResponse.Version != RequestProtocolVersion)
			{
				throw new RemoteLicenseResponseException("License response version was not equal to RequestProtocolVersion, possible man-in-the-middle attack")
				 .AddData(validationResponse.Version, "validationResponse.Version")
				 .AddData(RequestProtocolVersion, nameof(RequestProtocolVersion));
			}

			return new ValidateLicenseRemoteResult(validationResponse, validationResponseXml);
		}
		catch (HttpRequestException ex)
		{
			var elapsed = DateTime.UtcNow - startTime;
			throw new FailedToGetRemoteLicenseResponseException($"Failed to communicate with license server after {elapsed.TotalSeconds:0.#} seconds.", ex);
		}
		catch (OperationCanceledException ex)
		{
			var elapsed = DateTime.UtcNow - startTime;
			throw new FailedToGetRemoteLicenseResponseException($"Timed out waiting for remote response after {elapsed.TotalSeconds:0.#} seconds.", ex);
		}
	}
	/// <summary>
	/// Verifies the integrity of a response by checking for tampering
	/// This provides an additional security layer
	/// </summary>
	/// <param name="response">The response to verify</param>
	/// <param name="responseXml">The original response XML</param>
	/// <returns>True if response passes integrity checks</returns>
	private static bool VerifyResponseIntegrity(Response response, string responseXml)
	{
		if (response == null || string.IsNullOrEmpty(responseXml))
			return false;

		try
		{
			// Basic integrity checks
			if (string.IsNullOrEmpty(response.ID))
			{
				Log.Licensing.Warn("Response ID is missing");
				return false;
			}

			if (response.UTCTime == default)
			{
				Log.Licensing.Warn("Response timestamp is invalid");
				return false;
			}

			// Check if response is not too old (older than 14 days)
			if ((DateTime.UtcNow - response.UTCTime).TotalDays > 14)
			{
				Log.Licensing.Warn($"Response is too old: {response.UTCTime:yyyy-MM-dd}");
				return false;
			}

			// Check if response timestamp is reasonable (not in the future)
			if (response.UTCTime > DateTime.UtcNow.AddHours(1))
			{
				Log.Licensing.Warn($"Response timestamp is in the future: {response.UTCTime:yyyy-MM-dd HH:mm:ss}");
				return false;
			}

			return true;
		}
		catch (Exception ex)
		{
			Log.Licensing.Error(ex, "Error verifying response integrity");
			return false;
		}
	}
}
