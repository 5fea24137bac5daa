/*
 * Sends a System.Net.Mail message through the Microsoft Graph API, acting as the signed-in mailbox
 * (`Me`). SendEmailAsync runs three steps in order. It creates a draft, uploads the attachments
 * onto that draft by its Id, and then posts Send for the draft. Each Graph call is routed through
 * ExecuteWithTokenRefreshAsync, which refreshes the token once and repeats the call once when the
 * error looks like an authentication failure. Attachments go up in parallel: smaller files are
 * posted whole, and larger ones go through an upload session in chunks. Failures reach the caller
 * wrapped in MailException.
 */
using System.Diagnostics.CodeAnalysis;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using UnitsNet.NumberExtensions.NumberToInformation;

namespace TelnoRen.Model.Services.Email.Providers;

/// <summary>
/// Holds no per-send state beyond the injected Graph client, sender address and optional refresh
/// service, so concurrent sends share only those three read-only fields.
/// </summary>
public sealed class Office365EmailProvider : IEmailProvider, IDisposable
{
    private readonly Microsoft.Graph.GraphServiceClient _graphServiceClient;
    private readonly string _emailFrom;
    /// <summary>
    /// Optional; when null, any authentication error ends in TokenRefreshRequiredException because
    /// AttemptTokenRefreshAsync returns false.
    /// </summary>
    private readonly ITokenRefreshService? _tokenRefreshService;

    public Office365EmailProvider(
        [NotNull] Microsoft.Graph.GraphServiceClient graphServiceClient,
        string emailFrom,
        ITokenRefreshService? tokenRefreshService = null)
    {
        // A null or empty sender is rejected here, so SendEmailAsync can build a MailAddress from
        // it without a null check.
        ArgumentException.ThrowIfNullOrEmpty(emailFrom);
        _emailFrom = emailFrom;
        _graphServiceClient = graphServiceClient;
        _tokenRefreshService = tokenRefreshService;
    }

    public async Task SendEmailAsync(
        [NotNull] System.Net.Mail.MailMessage message, 
        CancellationToken cancellationToken = default)
    {
        try
        {
            // This overwrites the caller's From. CreateDraftMailAsync does not copy it into the
            // Graph message, so here it only sets the caller's MailMessage and appears in the log.
            message.From = new System.Net.Mail.MailAddress(_emailFrom);
            // Local wall-clock time, used only to report the elapsed time of the whole send in the
            // final debug line.
            var start = DateTime.Now;
            Log.General.Debug($"Sending mail to: {message.To} from: {message.From} with {message.Attachments.Count} attachments");
                    
            // Log attachment information for debugging
            foreach (var attachment in message.Attachments)
            {
                // Only FileStreams expose a length cheaply here. Other stream types log their type
                // name instead, and AddAttachmentsAsync copies them to a temp file later.
                if (attachment.ContentStream is System.IO.FileStream fs)
                {
                    Log.General.Trace($"Attachment: {attachment.Name}, Size: {fs.Length / 1024.0:F2} KB");
                }
                else
                {
                    Log.General.Trace($"Attachment: {attachment.Name}, Stream type: {attachment.ContentStream.GetType().Name}");
                }
            }

            // The draft must exist first, because both the attachment uploads and the send address
            // it by draftMessage.Id.
            var draftMessage = await ExecuteWithTokenRefreshAsync(
                () => CreateDraftMailAsync(message, cancellationToken), 
                cancellationToken).ConfigureAwait(false);
                    
            Log.General.Debug($"Draft message created with ID: {draftMessage.Id}");

            // The send is not started until every attachment task has finished, since Send posts
            // whatever the draft holds at that moment.
            await ExecuteWithTokenRefreshAsync(
                () => AddAttachmentsAsync(message, draftMessage, cancellationToken), 
                cancellationToken).ConfigureAwait(false);

            Log.General.Debug("All attachments added successfully");

            await ExecuteWithTokenRefreshAsync(
                () => SendMailAsync(draftMessage, cancellationToken), 
                cancellationToken).ConfigureAwait(false);
                    
            Log.General.Debug($"Mail successfully sent to {message.To} in {DateTime.Now.Subtract(start)}");
        }
        catch (TaskCanceledException ex)
        {
            Log.General.Warn($"Email sending operation timed out: {ex.Message}");
            // The timeout path only logs differently; like every other failure, including
            // TokenRefreshRequiredException, it is rethrown wrapped in MailException.
            throw new MailException(ex);
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Failed to send email");
            throw new MailException(ex);
        }
    }

    /// <summary>
    /// Runs the operation, and on an authentication-type ServiceException refreshes once and
    /// re-runs the operation once. A second failure from the re-run propagates unchanged. Calls are
    /// nested in places (CreateDraftMailAsync wraps its own call and is wrapped again here), so an
    /// auth error surviving the inner retry can trigger one more refresh in the outer layer.
    /// </summary>
    private async Task<T> ExecuteWithTokenRefreshAsync<T>(
        Func<Task<T>> operation, 
        CancellationToken cancellationToken)
    {
        try
        {
            return await operation().ConfigureAwait(false);
        }
        catch (Microsoft.Graph.ServiceException ex) when (IsAuthenticationError(ex))
        {
            Log.General.Debug($"Authentication error occurred: {ex.Message}. Attempting token refresh.");
            
            // A refresh that fails does not retry the operation. Instead it becomes
            // TokenRefreshRequiredException, carrying the original Graph error as inner exception.
            if (await AttemptTokenRefreshAsync(cancellationToken))
            {
                return await operation().ConfigureAwait(false);
            }
            
            // Token refresh failed, rethrow with more context
            throw new TokenRefreshRequiredException("Token refresh failed, user interaction required", ex);
        }
    }

    /// <summary>
    /// Turns every outcome into a bool. That covers no service, a false result and a thrown
    /// exception. A refresh failure is therefore never rethrown here; the caller decides what to
    /// throw.
    /// </summary>
    private async Task<bool> AttemptTokenRefreshAsync(CancellationToken cancellationToken)
    {
        if (_tokenRefreshService == null)
        {
            Log.General.Warn("No token refresh service available");
            return false;
        }

        try
        {
            var refreshSuccessful = await _tokenRefreshService.RefreshTokenAsync(cancellationToken).ConfigureAwait(false);
            
            if (refreshSuccessful)
            {
                Log.General.Debug("Token refresh successful, retrying operation.");
                return true;
            }
            else
            {
                Log.General.Warn("Token refresh failed. User authentication required.");
                return false;
            }
        }
        catch (Exception ex)
        {
            Log.General.Warn($"Exception during token refresh: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Adapts void operations to the generic overload by returning a dummy true, so both share one
    /// retry path.
    /// </summary>
    private Task<bool> ExecuteWithTokenRefreshAsync(
        Func<Task> operation, 
        CancellationToken cancellationToken)
    {
        return ExecuteWithTokenRefreshAsync(async () =>
        {
            await operation().ConfigureAwait(false);
            return true;
        }, cancellationToken);
    }

    /// <summary>
    /// Matches on status 401 or on the words "authentication" or "token" in the message,
    /// case-insensitively. A 400 whose message mentions "Token" would therefore also trigger a
    /// refresh.
    /// </summary>
    private static bool IsAuthenticationError(Microsoft.Graph.ServiceException ex)
    {
        return ex.ResponseStatusCode == 401 || 
               ex.Message.Contains("authentication", StringComparison.OrdinalIgnoreCase) ||
               ex.Message.Contains("token", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Posts Send for the draft. The draft comes from CreateDraftMailAsync, so its Id is the one
    /// the attachments were added to.
    /// </summary>
    private Task SendMailAsync(
        Microsoft.Graph.Models.Message? draftMessage, 
        CancellationToken cancellationToken = default)
    {
        return _graphServiceClient.Me.Messages[draftMessage.Id]
            .Send
            .PostAsync(cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Starts one upload task per attachment and awaits them together. The first exception from any
    /// task surfaces through Task.WhenAll after all of them have settled.
    /// </summary>
    private async Task AddAttachmentsAsync(
        System.Net.Mail.MailMessage originalMessage, 
        Microsoft.Graph.Models.Message? draftMessage, 
        CancellationToken cancellationToken = default)
    {
        var tasks = new List<Task>();
                
        foreach (var attachment in originalMessage.Attachments)
        {
            if (attachment == null)
            {
                Log.General.Warn("Null attachment found in mail message. Skipping.");
                continue;
            }
                    
            // Streams that are already FileStreams are uploaded straight from the caller's handle
            // and left open here. Other streams are copied to disk first, because the upload
            // helpers take a FileStream and name the attachment from its path.
            var contentStream = attachment.ContentStream;
                    
            // Ensure we have a FileStream for large file handling
            if (contentStream is not System.IO.FileStream fileStream)
            {
                // This is crucial for large file handling - we need a seekable stream
                Log.General.Warn($"Attachment '{attachment.Name}' has non-FileStream content. Attempting to convert.");
                try
                {
                    // Create a temporary file for the stream if it's not already a FileStream
                    var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    // A fresh GUID-named directory per attachment keeps two attachments with the
                    // same name from overwriting each other's temp copy.
                    System.IO.Directory.CreateDirectory(tempDir);
                    // Only the name's last part is used, so the copy stays inside tempDir.
                    var tempName = System.IO.Path.GetFileName(attachment.Name);
                    // The temp file carries the attachment's own name because the helpers use
                    // fileStream.Name as the Graph attachment name. Without a usable name it gets
                    // attachment_<guid>, which has no extension and so maps to
                    // application/octet-stream.
                    var tempFile = System.IO.Path.Combine(
                        tempDir, 
                        string.IsNullOrEmpty(tempName) ? $"attachment_{Guid.NewGuid():N}" : tempName);
                            
                    // The write handle is closed before the file is reopened read-only below; the
                    // using block ensures the copied bytes are flushed first.
                    await using (var tempFileStream = new System.IO.FileStream(
                        tempFile, 
                        System.IO.FileMode.Create, 
                        System.IO.FileAccess.Write))
                    {
                        await attachment.ContentStream.CopyToAsync(tempFileStream, cancellationToken);
                    }
                            
                    // This reopened stream is owned by the task below, which disposes it and then
                    // deletes the file and directory once the upload ends.
                    fileStream = new System.IO.FileStream(tempFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    
                    // Exceptions thrown inside this task are not caught by the surrounding catch.
                    // They surface later through Task.WhenAll.
                    tasks.Add(Task.Run(async () => {
                        try {
                            await (fileStream.Length >= 3.Megabytes().Bytes 
                                ? AddLargeAttachmentAsync(draftMessage, fileStream, cancellationToken)
                                : AddSmallAttachmentAsync(draftMessage, fileStream, cancellationToken));
                        } finally {
                            await fileStream.DisposeAsync();
                            // Deletion errors are swallowed so cleanup cannot mask the upload's
                            // own result.
                            try { System.IO.File.Delete(tempFile); System.IO.Directory.Delete(tempDir); } catch { /* Ignore deletion errors */ }
                        }
                    }, cancellationToken));
                            
                    // Skips the direct-FileStream path below, since this attachment is already
                    // queued.
                    continue;
                }
                catch (Exception ex)
                {
                    Log.General.Error(ex, $"Failed to convert attachment stream");
                    // Only failures of the copy-to-temp step land here, and the message includes
                    // the attachment name.
                    throw new MailException(new Exception($"Cannot process attachment '{attachment.Name}': {ex.Message}", ex));
                }
            }
            
            // Ensure the attachment name is not empty
            if (string.IsNullOrWhiteSpace(attachment.Name) && string.IsNullOrWhiteSpace(fileStream.Name))
            {
                var generatedName = $"attachment_{Guid.NewGuid():N}.dat";
                Log.General.Warn($"Attachment has no name. Using generated name: {generatedName}");
                attachment.Name = generatedName;
            }
            
            // Files of at least 3 megabytes use the upload session, and smaller ones are posted
            // whole. A 5 MB file takes the large path, while a 200 KB file takes the small one.
            var uploadTask = fileStream.Length >= 3.Megabytes().Bytes 
                ? AddLargeAttachmentAsync(draftMessage, fileStream, cancellationToken)
                : AddSmallAttachmentAsync(draftMessage, fileStream, cancellationToken);
                    
            tasks.Add(uploadTask);
        }

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Posts the whole file as one FileAttachment, making at most two attempts. After a first
    /// timeout, a file over 1 megabyte switches to the chunked path instead of retrying. Since
    /// callers send only files under 3 megabytes here, that covers roughly the 1 to 3 MB range.
    /// </summary>
    private async Task AddSmallAttachmentAsync(
        Microsoft.Graph.Models.Message? draftMessage, 
        System.IO.FileStream fileStream, 
        CancellationToken cancellationToken = default)
    {
        // The attachment name is the last segment of the stream's path, not MailMessage's
        // Attachment.Name.
        var fileName = System.IO.Path.GetFileName(fileStream.Name);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Log.General.Warn("File name is empty or null. Using a default file name.");
            fileName = $"attachment_{Guid.NewGuid():N}.dat";
        }

        Log.General.Trace($"Adding small attachment: {fileName} ({fileStream.Length / 1024.0:F2} KB)");
        
        // Add retry logic for small files
        int retryCount = 0;
        const int maxRetries = 1;

        // Trace of the loop: attempt one runs with retryCount 0, and a timeout raises it to 1.
        // Attempt two then runs, and a timeout there fails the retryCount < maxRetries filter. The
        // general catch below then wraps it in MailException.
        while (retryCount <= maxRetries)
        {
            try
            {
                // Ensure we're at the beginning of the stream
                fileStream.Seek(0, System.IO.SeekOrigin.Begin);
                
                // Read the file into memory
                var contentBytes = await fileStream.ReadAllBytesAsync().ConfigureAwait(false);
                
                // Create attachment and populate all required properties
                var attachmentItem = new Microsoft.Graph.Models.FileAttachment
                {
                    Name = fileName,
                    ContentType = DetermineContentType(fileName),
                    ContentBytes = contentBytes
                };

                // Log the attachment details for debugging
                Log.General.Trace($"Small attachment details: Name='{attachmentItem.Name}', " +
                    $"Size={contentBytes.Length}, " +
                    $"ContentType='{attachmentItem.ContentType}'");

                // Add attachment directly to the draft message
                await ExecuteWithTokenRefreshAsync(
                    () => _graphServiceClient.Me.Messages[draftMessage.Id]
                        .Attachments
                        .PostAsync(attachmentItem, cancellationToken: cancellationToken), 
                    cancellationToken).ConfigureAwait(false);

                // Success returns at once, so the loop only repeats after a first timeout.
                Log.General.Trace($"Successfully added small attachment: {fileName}");
                return; // Success, exit the retry loop
            }
            catch (TaskCanceledException) when (retryCount < maxRetries)
            {
                // This is a timeout - retry
                retryCount++;
                Log.General.Warn($"Timeout occurred while adding attachment. Retrying...");
                
                // Check if we should switch to the chunked upload approach
                if (fileStream.Length > 1.Megabytes().Bytes)
                {
                    Log.General.Warn("Switching to chunked upload approach after timeout.");
                    // The chunked upload reseeks the stream itself, so the partly read position
                    // from the failed attempt does not matter.
                    await AddLargeAttachmentAsync(draftMessage, fileStream, cancellationToken);
                    return;
                }
                
                // Wait a bit before retrying
                await Task.Delay(2000, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.General.Error(ex, $"Error adding attachment");
                // Any non-timeout error, or a second timeout, is wrapped with the original as
                // inner exception; there is no retry.
                throw new MailException(new Exception($"Failed to add attachment: {ex.Message}", ex));
            }
        }
        
        // If we got here, all retries failed
        throw new MailException(new Exception($"Failed to add attachment after retry: Timeout"));
    }

    /// <summary>
    /// Creates a Graph upload session for the draft and streams the file into it in chunks. Session
    /// creation plus upload is retried once after a timeout, with a 2 second pause, using the same
    /// two-attempt pattern as AddSmallAttachmentAsync.
    /// </summary>
    private async Task AddLargeAttachmentAsync(
        Microsoft.Graph.Models.Message? draftMessage, 
        System.IO.FileStream fileStream, 
        CancellationToken cancellationToken = default)
    {
        var fileName = System.IO.Path.GetFileName(fileStream.Name);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Log.General.Warn("File name is empty or null. Using a default file name.");
            fileName = $"attachment_{Guid.NewGuid():N}.dat";
        }

        Log.General.Trace($"Creating large attachment upload session for file: {fileName} ({fileStream.Length / 1048576.0:F2} MB)");

        // Add retry logic for session creation
        int retryCount = 0;
        const int maxRetries = 1;
        
        while (retryCount <= maxRetries)
        {
            try {
                // The session must be told the file's exact size and type up front. The bytes are
                // sent afterwards by LargeFileUploadTask.
                var largeAttachmentItem = new Microsoft.Graph.Models.AttachmentItem
                {
                    AttachmentType = Microsoft.Graph.Models.AttachmentType.File,
                    Name = fileName,
                    Size = fileStream.Length,
                    ContentType = DetermineContentType(fileName),
                };
                        
                // Log the attachment details for debugging
                Log.General.Trace($"Attachment details: Name='{largeAttachmentItem.Name}', " +
                                    $"Size={largeAttachmentItem.Size}, " +
                                    $"ContentType='{largeAttachmentItem.ContentType}'");
                        
                var uploadSession = await ExecuteWithTokenRefreshAsync(
                    () => _graphServiceClient.Me.Messages[draftMessage.Id]
                        .Attachments
                        .CreateUploadSession
                        .PostAsync(new Microsoft.Graph.Me.Messages.Item.Attachments.CreateUploadSession.CreateUploadSessionPostRequestBody
                        {
                            AttachmentItem = largeAttachmentItem
                        }, cancellationToken: cancellationToken), 
                    cancellationToken).ConfigureAwait(false);
                
                // Validate that we got a valid upload session response
                if (uploadSession == null)
                {
                    // Thrown inside the try, this is caught by the general catch below, so callers
                    // see it nested inside a second MailException.
                    throw new MailException(new Exception("Failed to create upload session - null response received"));
                }
                
                Log.General.Trace($"Upload session created successfully");
                
                // Successfully created upload session
                var uploadTask = new Microsoft.Graph.LargeFileUploadTask<Microsoft.Graph.Models.FileAttachment>(
                    uploadSession,
                    fileStream,
                    327680);
                
                var totalLength = fileStream.Length;
                // totalLength is captured once so the callback can report a fraction; 163840 of
                // 655360 bytes logs as 25.00%.
                var progress = new Progress<long>(bytesUploaded =>
                {
                    Log.General.Debug($"Upload progress for {fileName}: {(double)bytesUploaded / totalLength:P2}");
                });

                // Make sure we're at the beginning of the file when starting the upload
                fileStream.Seek(0, System.IO.SeekOrigin.Begin);
                // The 3 is passed to the SDK's upload call as its try count. This is separate from
                // this method's own one-retry loop around session creation.
                await uploadTask.UploadAsync(progress, 3, cancellationToken).ConfigureAwait(false);
                Log.General.Debug($"Successfully uploaded attachment");
                return; // Success, exit the retry loop
            }
            catch (TaskCanceledException) when (retryCount < maxRetries)
            {
                // This is a timeout - retry
                retryCount++;
                Log.General.Warn($"Timeout occurred during large file upload. Retrying...");
                
                // Wait a bit before retrying
                await Task.Delay(2000, cancellationToken);
            }
            catch (Exception ex) {
                Log.General.Error(ex, $"Error uploading attachment");
                // Unlike the small path, the original exception is wrapped directly, without an
                // added message.
                throw new MailException(ex);
            }
        }
        
        // If we got here, all retries failed
        throw new MailException(new Exception($"Failed to upload attachment after retry: Timeout"));
    }

    /// <summary>
    /// Only subject, body, To and CC are copied into the draft, and attachments are added
    /// afterwards by AddAttachmentsAsync. The body is always sent as HTML, so a plain-text body is
    /// interpreted as HTML by Graph.
    /// </summary>
    private Task<Microsoft.Graph.Models.Message> CreateDraftMailAsync(
        System.Net.Mail.MailMessage originalMessage, 
        CancellationToken cancellationToken = default)
    {
        var graphMailMessage = new Microsoft.Graph.Models.Message
        {
            Subject = originalMessage.Subject,
            Body = new Microsoft.Graph.Models.ItemBody
            {
                ContentType = Microsoft.Graph.Models.BodyType.Html,
                Content = originalMessage.Body
            },
            ToRecipients = ToRecipients(originalMessage.To),
            CcRecipients = ToRecipients(originalMessage.CC),
            IsDraft = true
        };

        // Create draft using Graph API
        return ExecuteWithTokenRefreshAsync(
            () => _graphServiceClient.Me.Messages.PostAsync(graphMailMessage, cancellationToken: cancellationToken), 
            cancellationToken);
    }

    /// <summary>
    /// Copies only the address, not the display name. An empty collection yields an empty list.
    /// </summary>
    private static List<Microsoft.Graph.Models.Recipient> ToRecipients(System.Net.Mail.MailAddressCollection mailAddress)
    {
        return mailAddress.Select(to => new Microsoft.Graph.Models.Recipient
        {
            EmailAddress = new Microsoft.Graph.Models.EmailAddress
            {
                Address = to.Address
            }
        }).ToList();
    }

    private string DetermineContentType(string fileName)
    {
        // The extension is lowercased so "Report.PDF" maps like ".pdf" to application/pdf. A name
        // without a listed extension falls to application/octet-stream.
        var extension = System.IO.Path.GetExtension(fileName).ToLowerInvariant();
        return extension switch
        {
            ".pdf" => "application/pdf",
            ".jpg" => "image/jpeg",
            ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".txt" => "text/plain",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".ppt" => "application/vnd.ms-powerpoint",
            ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ".zip" => "application/zip",
            _ => "application/octet-stream"
        };
    }

    /// <summary>
    /// Empty: the injected Graph client is not disposed here, and no other disposable state is held
    /// between calls.
    /// </summary>
    public void Dispose() { }
}
