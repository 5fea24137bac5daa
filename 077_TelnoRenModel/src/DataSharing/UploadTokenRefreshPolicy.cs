using System.Globalization;
using System.Text.RegularExpressions;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.DataSharing
{
	/// <summary>
	/// Gives an upload a new security token before the one it started with runs out, and once more when the data lake
	/// refuses a request because its token has expired.
	/// </summary>
	/// <remarks>
	/// The expiry is read out of the token itself rather than assumed, and the refresh happens when a quarter of the token's
	/// life, or at least <see cref="MinimumRefreshMargin"/>, is left.
	/// </remarks>
	internal sealed partial class UploadTokenRefreshPolicy : HttpPipelinePolicy
	{
		private const string StorageErrorCodeHeader = "x-ms-error-code";

		private const string AuthorizationFailureCode = "AuthenticationFailed";

		/// <summary>The least time before the token's expiry at which it is refreshed.</summary>
		internal static readonly TimeSpan MinimumRefreshMargin = TimeSpan.FromMinutes(2);

		/// <summary>The least time between two requests for a new token made ahead of the token's expiry.</summary>
		internal static readonly TimeSpan MinimumTimeBetweenRequests = TimeSpan.FromSeconds(30);

		/// <summary>How long one request for a token may take before the upload goes on with the token it has.</summary>
		internal static readonly TimeSpan TokenRequestTimeout = TimeSpan.FromSeconds(20);

		private readonly AzureSasCredential _credential;

		private readonly DataLakeUploadToken _firstToken;

		private readonly Func<CancellationToken, Task<DataLakeUploadToken>> _fetchToken;

		private readonly TimeProvider _timeProvider;

		private long _tokenRequestedAt;

		private TimeSpan? _tokenLifetime;

		private long _lastRequestEndedAt;

		private bool _warnedNoExpiry;

		private readonly SemaphoreSlim _refreshLock = new(1, 1);

		public UploadTokenRefreshPolicy(
			AzureSasCredential credential,
			DataLakeUploadToken token,
			long tokenRequestedAt,
			DateTimeOffset tokenRequestedAtUtc,
			Func<CancellationToken, Task<DataLakeUploadToken>> fetchToken,
			TimeProvider timeProvider)
		{
			_credential = credential;
			_firstToken = token;
			_fetchToken = fetchToken;
			_timeProvider = timeProvider;
			_tokenRequestedAt = tokenRequestedAt;
			// The constructor counts as a just-finished request, so a first refresh ahead of
			// expiry cannot happen in the first thirty seconds.
			_lastRequestEndedAt = timeProvider.GetTimestamp();
			_tokenLifetime = ReadLifetime(token, tokenRequestedAtUtc);
		}

		/// <inheritdoc/>
		public override async ValueTask ProcessAsync(HttpMessage message, ReadOnlyMemory<HttpPipelinePolicy> pipeline)
		{
			await RefreshAsync(null, message.CancellationToken).ConfigureAwait(false);

			await ProcessNextAsync(message, pipeline).ConfigureAwait(false);

			// Only one replay per request. If the refresh fails, the 403 response is passed on
			// unchanged.
			if (IsExpiredTokenResponse(message) &&
			    await RefreshAsync(message.Request.Uri.Query, message.CancellationToken).ConfigureAwait(false))
			{
				// The refused response is dropped before the replay, so its stream is released
				// here.
				if (message.Response.ContentStream is { } contentStream)
				{
					await contentStream.DisposeAsync().ConfigureAwait(false);
				}

				// The user agent header is removed so the replay does not add it a second time.
				PrepareReplay(message);
				await ProcessNextAsync(message, pipeline).ConfigureAwait(false);
			}
		}

		/// <inheritdoc/>
		public override void Process(HttpMessage message, ReadOnlyMemory<HttpPipelinePolicy> pipeline)
		{
			RefreshAsync(null, message.CancellationToken).GetAwaiter().GetResult();

			ProcessNext(message, pipeline);

			if (IsExpiredTokenResponse(message) &&
			    RefreshAsync(message.Request.Uri.Query, message.CancellationToken).GetAwaiter().GetResult())
			{
				message.Response.ContentStream?.Dispose();
				PrepareReplay(message);
				ProcessNext(message, pipeline);
			}
		}

		/// <summary>Makes a request that was just sent ready to be sent again by removing its user agent header.</summary>
		private static void PrepareReplay(HttpMessage message) => message.Request.Headers.Remove(HttpHeader.Names.UserAgent);

		/// <summary>Reads the moment the token stops being valid from an account SAS, or null when there is none.</summary>
		internal static DateTimeOffset? ReadExpiry(string sas)
		{
			// Takes the first "se" parameter. Its value is URL-encoded, hence the unescape.
			var expiry = sas.TrimStart('?').Split('&')
				.FirstOrDefault(p => p.StartsWith("se=", StringComparison.Ordinal));
			if (expiry is null)
			{
				return null;
			}

			// A value without a time zone is read as UTC. An unparseable value counts as no
			// expiry.
			return DateTimeOffset.TryParse(
				Uri.UnescapeDataString(expiry["se=".Length..]),
				CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
				out var parsed)
				? parsed
				: null;
		}

		/// <summary>
		/// True when the response is a 403 authentication failure from the data lake whose body says the token it was sent
		/// has expired.
		/// </summary>
		internal static bool IsExpiredTokenResponse(HttpMessage message)
		{
			if (!message.HasResponse || message.Response.Status != 403)
			{
				return false;
			}

			if (!message.Response.Headers.TryGetValue(StorageErrorCodeHeader, out var code) ||
			    code != AuthorizationFailureCode)
			{
				return false;
			}

			try
			{
				// Reading the body as a string can throw InvalidOperationException.
				return DescribesExpiredToken(message.Response.Content.ToString());
			}
			catch (InvalidOperationException)
			{
				// The body could not be read, so the reason for the refusal is unknown.
				return false;
			}
		}

		/// <summary>
		/// True when the body names an expired signature, or refuses a signed time frame whose current time is at or past
		/// its expiry.
		/// </summary>
		internal static bool DescribesExpiredToken(string body)
		{
			// One of the two ways the service reports an expired signature. The other is the time
			// frame message with its moments.
			if (body.Contains("Signed expiry time", StringComparison.Ordinal))
			{
				return true;
			}

			var match = TimeFrameRefusal().Match(body);
			return match.Success &&
			       TryReadHttpDate(match.Groups["expiry"].Value, out var expiry) &&
			       TryReadHttpDate(match.Groups["current"].Value, out var now) &&
			       now >= expiry;
		}

		/// <summary>The message a storage account gives for a signed time frame that does not hold, with its moments.</summary>
		[GeneratedRegex(@"Signature not valid in the specified time frame: Start \[(?<start>[^\]]*)\] - Expiry \[(?<expiry>[^\]]*)\] - Current \[(?<current>[^\]]*)\]")]
		private static partial Regex TimeFrameRefusal();

		private static bool TryReadHttpDate(string text, out DateTimeOffset time) =>
			DateTimeOffset.TryParse(
				text,
				CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
				out time);

		private TimeSpan? ReadLifetime(DataLakeUploadToken token, DateTimeOffset requestedAtUtc)
		{
			var expiry = ReadExpiry(token.SasQueryParameters);
			if (expiry is null)
			{
				// Warned once; without a readable expiry the token is never refreshed ahead of time.
				if (!_warnedNoExpiry)
				{
					_warnedNoExpiry = true;
					Log.Model.Warn("The upload token has no expiry time that can be read, so the upload does not refresh it.");
				}

				return null;
			}

			// When the token carries no issue time, the lifetime is counted from the moment it was
			// requested. That can make the lifetime a little longer than it really is.
			return expiry.Value - (token.IssuedAt ?? requestedAtUtc);
		}

		private bool IsNearItsEnd()
		{
			if (_tokenLifetime is not { } lifetime)
			{
				return false;
			}

			// Refresh when a quarter of the lifetime remains, but never later than two minutes
			// before expiry. For a one-hour token the margin is 15 minutes, so the refresh starts
			// 45 minutes after the request. For a four-minute token the margin is two minutes, so
			// it starts after two minutes.
			var margin = TimeSpan.FromTicks(Math.Max(MinimumRefreshMargin.Ticks, lifetime.Ticks / 4));
			return _timeProvider.GetElapsedTime(_tokenRequestedAt) >= lifetime - margin;
		}

		private bool MayAskAgain() => _timeProvider.GetElapsedTime(_lastRequestEndedAt) >= MinimumTimeBetweenRequests;

		/// <summary>
		/// Tells whether the refused request used the signature now held, by checking that the
		/// signature text appears in its query.
		/// </summary>
		private bool WasSignedWithCurrentToken(string query) =>
			query.Contains(_credential.Signature.TrimStart('?'), StringComparison.Ordinal);

		/// <summary>
		/// Gets a new token and puts it in place of the current one, when the current one is near its end or a request
		/// signed with it was refused as expired. Returns true when the refused request may be sent again.
		/// </summary>
		private async Task<bool> RefreshAsync(string? rejectedQuery, CancellationToken cancellationToken)
		{
			var expired = rejectedQuery is not null;
			// Fast path without the lock: most requests neither come near the expiry nor get
			// refused.
			if (!expired && !IsNearItsEnd())
			{
				return false;
			}

			await _refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
			try
			{
				// The refused request was signed with a token that has already been replaced.
				if (expired && !WasSignedWithCurrentToken(rejectedQuery!))
				{
					return true;
				}

				// Checked again under the lock, because a waiting caller may find that another
				// caller refreshed the token while it waited.
				if (!expired && (!IsNearItsEnd() || !MayAskAgain()))
				{
					return false;
				}

				var requestedAt = _timeProvider.GetTimestamp();
				var requestedAtUtc = _timeProvider.GetUtcNow();
				DataLakeUploadToken fresh;
				try
				{
					// Bounded, so a request that does not answer cannot stall the upload.
					using var timeout = new CancellationTokenSource(TokenRequestTimeout, _timeProvider);
					using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
					fresh = await _fetchToken(linked.Token).ConfigureAwait(false);
				}
				catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
				{
					Log.Model.Warn(ex, "Could not refresh the upload token. The upload goes on with the current one.");
					return false;
				}
				finally
				{
					// Set even when the fetch fails, so a failing service is asked at most once
					// every thirty seconds ahead of expiry.
					_lastRequestEndedAt = _timeProvider.GetTimestamp();
				}

				// The credential only changes the signature, so a token for another account or
				// file system cannot be swapped in. The upload is stopped rather than sent
				// elsewhere.
				if (fresh.DfsUri != _firstToken.DfsUri || fresh.FileSystem != _firstToken.FileSystem)
				{
					throw new InvalidOperationException(
						"The refreshed upload token is for another storage account or file system, so the upload stops.");
				}

				// Read before Update, which overwrites the signature.
				var previousExpiry = ReadExpiry(_credential.Signature);
				_credential.Update(fresh.SasQueryParameters);
				_tokenRequestedAt = requestedAt;
				_tokenLifetime = ReadLifetime(fresh, requestedAtUtc);

				Log.Model.Info(
					$"Refreshed the upload token{(expired ? " after the data lake refused it as expired" : "")}. Expiry was {previousExpiry:u}, is now {ReadExpiry(fresh.SasQueryParameters):u}.");
				return true;
			}
			finally
			{
				_refreshLock.Release();
			}
		}
	}
}
