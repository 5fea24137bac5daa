/*
 * Sends a System.Net.Mail MailMessage through Microsoft Graph as the signed-in user. It first
 * creates a draft with the subject, HTML body, To and CC, then uploads each attachment to that
 * draft, then sends the draft. Draft creation, attachment posts, upload-session creation and the
 * send all pass through ExecuteWithTokenRefreshAsync: on a 401 it asks the optional token refresh
 * service once and repeats the call once. Attachments under 3 MB are posted as inline bytes;
 * larger ones go through a chunked upload session; non-file streams are first copied to a temp
 * file. Failures are logged by kind and rethrown wrapped in MailException, but a cancellation the
 * caller requested passes through unwrapped.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using UnitsNet.NumberExtensions.NumberToInformation;
using AttachmentType = Microsoft.Graph.Models.AttachmentType;

namespace TelnoRen.Model.Services.Email.Providers;

public sealed class Office365EmailProvider : IEmailProvider, IDisposable
{
    /// <summary>
    /// Client whose Me endpoint is used for every request, so all mail is created in and sent from
    /// the account the client is authenticated as.
    /// </summary>
    private readonly GraphServiceClient _graphServiceClient;
    private readonly string _emailFrom;
    /// <summary>
    /// Optional; when null, a 401 from Graph is rethrown at once without a retry.
    /// </summary>
    private readonly ITokenRefreshService? _tokenRefreshService;

    public Office365EmailProvider(
        [NotNull] GraphServiceClient graphServiceClient,
        string emailFrom,
        ITokenRefreshService? tokenRefreshService = null)
    {
        // Runs before any field is set, so a null or empty sender throws and no instance is
        // created.
        ArgumentException.ThrowIfNullOrEmpty(emailFrom);

        _emailFrom = emailFrom;
        _graphServiceClient = graphServiceClient;
        _tokenRefreshService = tokenRefreshService;
    }

    public async Task SendEmailAsync(
        [NotNull] MailMessage message,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Overwrites whatever From the caller set, mutating the caller's MailMessage; the
            // Graph draft built later does not copy this field.
            message.From = new MailAddress(_emailFrom);
            // Used only to report the elapsed send time in the final debug line.
            var start = DateTime.Now;

            Log.General.Debug($"Sending mail to: {message.To} from: {message.From} with {message.Attachments.Count} attachments");
            foreach (var attachment in message.Attachments)
            {
                // Only a FileStream length is logged, because other stream types may not support
                // Length; for those only the type name is logged.
                if (attachment.ContentStream is FileStream fileStream)
                {
                    Log.General.Trace($"Attachment: {attachment.Name}, Size: {fileStream.Length / 1024.0:F2} KB");
                }
                else
                {
                    Log.General.Trace($"Attachment: {attachment.Name}, Stream type: {attachment.ContentStream.GetType().Name}");
                }
            }
            
            // The draft must exist first, because its Id is the target of every attachment upload
            // and of the final send.
            var draftMessage = await ExecuteWithTokenRefreshAsync(
                () => CreateDraftMailAsync(message, cancellationToken),
                cancellationToken).ConfigureAwait(false);
            
            Log.General.Debug($"Draft message created with ID: {draftMessage.Id}");
            
            // Not wrapped as a whole; each Graph call inside the attachment helpers does its own
            // token-refresh retry.
            await AddAttachmentsAsync(message, draftMessage, cancellationToken)
                .ConfigureAwait(false);
            
            Log.General.Debug("All attachments added successfully");
            
            // Sending happens only after every attachment task has finished, so the message never
            // goes out with a partial attachment set; the bool result is ignored.
            await ExecuteWithTokenRefreshAsync(
                () => SendMailAsync(draftMessage, cancellationToken),
                cancellationToken).ConfigureAwait(false);

            Log.General.Debug($"Mail successfully sent to {message.To} in {DateTime.Now.Subtract(start)}");
        }
        catch (TaskCanceledException tcx) when (!cancellationToken.IsCancellationRequested)
        {
            // A TaskCanceledException while the caller's token is still live is treated as a
            // timeout, for example an HTTP client timeout, rather than as a requested cancel.
            Log.General.Warn(tcx, "Email sending operation timed out");
            throw new MailException(tcx);
        }
        catch (Exception bx) when (bx is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Wraps everything except a cancellation the caller asked for, which propagates
            // unchanged; this includes MailException instances already thrown by the attachment
            // helpers, which get wrapped a second time.
            LogFailure(bx, "Failed to send email");
			throw new MailException(bx);
        }
    }

    private static void LogFailure(Exception e, string message)
    {
        // Checks run in order and the first match wins: network failures and expired sign-in are
        // logged as warnings, and everything else as an error.
        if (MailException.IsTransientNetworkFailure(e))
        {
            Log.General.Warn(e, $"{message}: the network connection failed");
            return;
        }

        if (MailException.IsSignInRequired(e))
        {
            Log.General.Warn(e, $"{message}: the Microsoft 365 sign-in expired and the user must sign in again");
            return;
        }

        Log.General.Error(e, message);
    }

    /// <summary>
    /// Runs operation once. On an ApiException with status 401, it refreshes the token and runs
    /// operation a second time. Any exception from that second run, including another 401,
    /// propagates because it is thrown outside the catch filter. The operation must therefore be
    /// safe to invoke twice.
    /// </summary>
    private async Task<T> ExecuteWithTokenRefreshAsync<T>(
        Func<Task<T>> operation,
        CancellationToken cancellationToken)
    {
        try
        {
            return await operation().ConfigureAwait(false);
        }
        catch (ApiException ex) when (IsAuthenticationError(ex))
        {
            if (await AttemptTokenRefreshAsync(cancellationToken).ConfigureAwait(false))
            {
                return await operation().ConfigureAwait(false);
            }
            // Rethrows the original 401 with its stack intact when no refresh service exists or
            // the refresh reports failure.
            throw;
        }
    }

    /// <summary>
    /// Returns true only when a service is configured and its refresh reports success; this result
    /// alone decides whether the failed call is repeated.
    /// </summary>
    private async Task<bool> AttemptTokenRefreshAsync(CancellationToken cancellationToken)
    {
        if (_tokenRefreshService is null)
        {
            Log.General.Warn("No token refresh service available");
            return false;
        }

        if (await _tokenRefreshService.RefreshTokenAsync(cancellationToken).ConfigureAwait(false))
        {
            Log.General.Debug("Token refresh successful, retrying operation.");
            return true;
        }

        Log.General.Warn("Token refresh failed. User authentication required.");
        return false;
    }

    /// <summary>
    /// Adapts a void async operation to the generic retry by returning a dummy true, so both kinds
    /// share one 401 handling path.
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

    private static bool IsAuthenticationError(ApiException ex)
    {
        // Only 401 triggers a refresh; other statuses such as 403 are rethrown directly.
        return ex.ResponseStatusCode == 401; // Unauthorized
    }

    private Task SendMailAsync(Message draftMessage, CancellationToken cancellationToken = default)
    {
        // Posts to the send action of the draft created earlier; the Id is taken from the Graph
        // response and asserted non-null.
        return _graphServiceClient.Me.Messages[draftMessage.Id!].Send.PostAsync(cancellationToken: cancellationToken);
    }

    private async Task AddAttachmentsAsync(
        MailMessage originalMessage,
        Message draftMessage,
        CancellationToken cancellationToken = default)
    {
        // Uploads run concurrently: direct FileStream uploads start as soon as their task is
        // created, and converted streams run on the thread pool.
        var tasks = new List<Task>();

        foreach (var attachment in originalMessage.Attachments)
        {
            // A null entry is logged and skipped instead of failing the whole message.
            if (attachment == null)
            {
                Log.General.Warn("Null attachment found in mail message. Skipping.");
                continue;
            }

            // Graph uploads here need a named, seekable FileStream, so any other stream is copied
            // to a temp file first.
            if (attachment.ContentStream is not FileStream fileStream)
            {
                Log.General.Warn($"Attachment '{attachment.Name}' has non-FileStream content. Attempting to convert.");

                try {
                    // Create a temporary file to convert stream to FileStream
                    var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(tempDir);
                    // Only the name's last part is used, so the copy stays inside tempDir.
                    var tempName = Path.GetFileName(attachment.Name);
                    // With an empty name the temp file gets a generated name without an extension,
                    // so DetermineContentType later falls back to application/octet-stream.
                    // Otherwise the file keeps the attachment's own name, and because the upload
                    // helpers name attachments after fileStream.Name, the recipient sees that
                    // original name.
                    var tempFile = Path.Combine(tempDir,
                        string.IsNullOrEmpty(tempName) ? $"attachment_{Guid.NewGuid():N}" : tempName);

                    // The write stream is closed before the file is reopened for reading, so all
                    // copied bytes are on disk; the copy starts at the source stream's current
                    // position.
                    await using (var tempFileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                    {
                        await attachment.ContentStream.CopyToAsync(tempFileStream, cancellationToken);
                    }

                    // Re-open as FileStream
                    fileStream = new FileStream(tempFile, FileMode.Open, FileAccess.Read);
                    // Define the task to add the attachment
                    tasks.Add(Task.Run(async () =>
                    {
                        // The finally block runs whether the upload succeeds or throws, so the
                        // read handle is released before the delete.
                        try
                        {
                            // Proceed with attachment handling
                            await (fileStream.Length < 3.Megabytes().Bytes
                                ? AddSmallAttachmentAsync(draftMessage, fileStream, cancellationToken)
                                : AddLargeAttachmentAsync(draftMessage, fileStream, cancellationToken));
                        }
                        finally
                        {
                            // Clean up the temporary file
                            await fileStream.DisposeAsync();
                            try
                            {
                                // The file is deleted before the directory because
                                // Directory.Delete without recursion requires an empty directory;
                                // any deletion error is swallowed.
                                File.Delete(tempFile);
                                Directory.Delete(tempDir);
                            }
                            catch { /* ignore deletion errors */ }
                        }
                        return;
                    }, cancellationToken));
                    // The upload is already queued, so the name check and direct upload below are
                    // skipped for converted streams.
                    continue;
                }
                catch (Exception e)
                {
                    // Only failures while copying, reopening or queuing land here; an upload
                    // failure inside the Task.Run surfaces later from Task.WhenAll.
                    Log.General.Error(e, $"Failed to convert attachment stream");
                    throw new MailException(new Exception("Cannot process attachment '" + attachment.Name + "': " + e.Message, e));
                }
            }

            // Validate attachment name
            if (string.IsNullOrWhiteSpace(attachment.Name) && string.IsNullOrWhiteSpace(fileStream.Name))
            {
                // Generate a fallback name if needed
                string fallbackName = "attachment_" + Guid.NewGuid().ToString("N") + ".dat";
                // Only reached when both the attachment name and the file path name are blank. The
                // helpers name the upload from fileStream.Name, so this renames only the
                // MailMessage's attachment.
                Log.General.Warn($"Attachment has no name. Using generated name: {fallbackName}");
                attachment.Name = fallbackName;
            }

            // UnitsNet megabytes are decimal, so the cutoff is 3,000,000 bytes: a 2,500,000-byte
            // file is posted inline, while a 3,000,000-byte file goes through an upload session.
            var task = fileStream.Length < 3.Megabytes().Bytes
                ? AddSmallAttachmentAsync(draftMessage, fileStream, cancellationToken)
                : AddLargeAttachmentAsync(draftMessage, fileStream, cancellationToken);
            tasks.Add(task);
        }

        // Waits for every upload; if any fails, the first exception is rethrown here after all
        // tasks have completed.
        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Reads the whole file into memory and posts it as one FileAttachment, named after the last
    /// segment of the file's path.
    /// </summary>
    private async Task AddSmallAttachmentAsync(
        Message draftMessage,
        FileStream fileStream,
        CancellationToken cancellationToken = default)
    {

        // Get filename from stream
        var fileName = Path.GetFileName(fileStream.Name);

        // Validate filename
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Log.General.Warn("File name is empty or null. Using a default file name.");
            fileName = "attachment_" + Guid.NewGuid().ToString("N") + ".dat";
        }

        Log.General.Trace($"Adding small attachment: {fileName} ({fileStream.Length / 1024.0:F2} KB)");

        // Retry logic for timeouts
        int attempt = 0;
        // At most two passes; only a TaskCanceledException on the first pass is retried, and any
        // other failure ends the method with a MailException.
        while (attempt < 2) // Try up to 2 times
        {
            try
            {
                // Read the file content
                fileStream.Seek(0, SeekOrigin.Begin);
                // Sized from the current length so that ReadExactlyAsync either fills the buffer
                // or throws at end of stream.
                byte[] contentBytes = new byte[fileStream.Length];
                await fileStream.ReadExactlyAsync(contentBytes, cancellationToken).ConfigureAwait(false);

                // Create the file attachment
                var attachmentItem = new FileAttachment
                {
                    Name = fileName,
                    ContentType = DetermineContentType(fileName),
                    ContentBytes = contentBytes
                };

                // Log the attachment details before sending
                Log.General.Trace($"Small attachment details: Name='{attachmentItem.Name}', " +
                    $"Size={contentBytes.Length}, " +
                    $"ContentType='{attachmentItem.ContentType}'");

                // Add the attachment to the draft message
                await ExecuteWithTokenRefreshAsync(
                    () => _graphServiceClient.Me.Messages[draftMessage.Id!].Attachments
                        .PostAsync(attachmentItem, cancellationToken: cancellationToken),
                        cancellationToken).ConfigureAwait(false);

                Log.General.Trace($"Successfully added small attachment: {fileName}");
                return; // Success, exit the method
            }
            catch (TaskCanceledException) when (attempt == 0)
            {
                Log.General.Warn($"Timeout occurred while adding attachment. Retrying...");

                // For timeouts on larger files, switch to the chunked approach
                if (fileStream.Length > 1.Megabytes().Bytes)
                {
                    Log.General.Warn("Switching to chunked upload approach after timeout.");
                    await AddLargeAttachmentAsync(draftMessage, fileStream, cancellationToken);
                    return; // If switching to large attachment, exit method
                }
                // Waits two seconds before the second pass; if the caller cancels meanwhile, the
                // delay throws and ends the method.
                await Task.Delay(2000, cancellationToken);
                attempt++;
            }
            catch (Exception e)
            {
                // This also wraps a 401 that ExecuteWithTokenRefreshAsync rethrew, with the Graph
                // error message copied into the new text.
                LogFailure(e, "Error adding attachment");
                throw new MailException(new Exception("Failed to add attachment: " + e.Message, e));
            }
        }

        // If we reach here, both attempts failed
        throw new MailException(new Exception("Failed to add attachment after retry: Timeout"));
    }

    /// <summary>
    /// Creates a Graph upload session for the draft, declaring name, size and content type, then
    /// streams the file into it in fixed-size chunks.
    /// </summary>
    private async Task AddLargeAttachmentAsync(
        Message draftMessage,
        FileStream fileStream,
        CancellationToken cancellationToken = default)
    {
        // Get filename from stream
        var fileName = Path.GetFileName(fileStream.Name);

        // Validate filename
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Log.General.Warn("File name is empty or null. Using a default file name.");
            fileName = "attachment_" + Guid.NewGuid().ToString("N") + ".dat";
        }

        Log.General.Trace($"Creating large attachment upload session for file: {fileName} ({fileStream.Length / 1024.0 / 1024.0:F2} MB)");

        // Retry logic for timeouts
        int attempt = 0;
        while (attempt < 2) // Try up to 2 times
        {
            try
            {
                // First, create the attachment object with required properties
                var largeAttachmentItem = new AttachmentItem
                {
                    AttachmentType = AttachmentType.File,
                    Name = fileName,
                    Size = fileStream.Length,
                    ContentType = DetermineContentType(fileName)
                };
                // Size is declared up front so the session knows the total length of the chunked
                // upload that follows.
                Log.General.Trace($"Attachment details: Name='{largeAttachmentItem.Name}', " +
                                  $"Size={largeAttachmentItem.Size}, " +
                                  $"ContentType='{largeAttachmentItem.ContentType}'");

                // A new session is created on each pass, so a retry after a timeout starts the
                // upload from scratch.
                var uploadSession = await ExecuteWithTokenRefreshAsync(
                    () => _graphServiceClient.Me.Messages[draftMessage.Id!].Attachments.CreateUploadSession
                    .PostAsync(new Microsoft.Graph.Me.Messages.Item.Attachments.CreateUploadSession.CreateUploadSessionPostRequestBody { AttachmentItem = largeAttachmentItem }, cancellationToken: cancellationToken),
                    cancellationToken).ConfigureAwait(false);

                if (uploadSession == null)
                {
                    // Thrown inside the try, so the general catch below logs it and wraps it once
                    // more.
                    throw new MailException(new Exception("Failed to create upload session - null response received"));
                }

                Log.General.Trace($"Upload session created successfully");

                // Create upload task with the session
                var uploadTask = new LargeFileUploadTask<FileAttachment>(
                    uploadSession,
                    fileStream,
                    320 * 1024 // 320 KB chunks
                );

                // Track progress for the upload
                var totalLength = fileStream.Length;
                // Progress<T> posts reports asynchronously, so progress lines may appear after
                // UploadAsync has already returned.
                var progress = new Progress<long>(bytesUploaded =>
                {
                    Log.General.Debug($"Upload progress for {fileName}: {(double)bytesUploaded / totalLength:P2}");
                });

                // Seek to the beginning of the stream before uploading
                fileStream.Seek(0, SeekOrigin.Begin);
                // The 3 is passed as the upload task's maximum number of tries, separate from the
                // two-pass timeout loop around it.
                await uploadTask.UploadAsync(progress, 3, cancellationToken).ConfigureAwait(false);

                Log.General.Debug($"Successfully uploaded attachment");

                return; // Success, exit the method
            }
            catch (TaskCanceledException) when (attempt == 0)
            {
                // Only the first timeout is retried; a second one goes to the general catch and is
                // wrapped.
                Log.General.Warn($"Timeout occurred during large file upload. Retrying...");
                await Task.Delay(2000, cancellationToken);
                attempt++;
            }
            catch (Exception e)
            {
                LogFailure(e, "Error uploading attachment");
                throw new MailException(e);
            }
        }

        // If we reach here, both attempts failed
        throw new MailException(new Exception("Failed to upload attachment after retry: Timeout"));
    }

    private Task<Message> CreateDraftMailAsync(
        MailMessage originalMessage,
        CancellationToken cancellationToken = default)
    {
        // Only subject, body, To and CC carry over; the body is always sent as HTML whatever the
        // MailMessage's IsBodyHtml says.
        var newMessage = new Message
        {
            Subject = originalMessage.Subject,
            Body = new ItemBody
            {
                ContentType = BodyType.Html,
                Content = originalMessage.Body
            },
            ToRecipients = ToRecipients(originalMessage.To),
            CcRecipients = ToRecipients(originalMessage.CC),
            IsDraft = true,
        };

        // Posting to Me.Messages stores the message as a draft in the signed-in mailbox and
        // returns it with the Id used by later calls.
        return _graphServiceClient.Me.Messages.PostAsync(newMessage, cancellationToken: cancellationToken);
    }

    private static List<Recipient>? ToRecipients(MailAddressCollection mailAddress)
    {
        // Only the address is kept, so display names are dropped; an empty collection yields an
        // empty list, never null.
        return [.. mailAddress.Select(to =>
            new Recipient
            {
                EmailAddress = new Microsoft.Graph.Models.EmailAddress
                {
                    Address = to.Address
                }
            })];
    }

    /// <summary>
    /// Determines the content type based on file extension
    /// </summary>
    /// <param name="fileName">The name of the file including extension</param>
    /// <returns>The appropriate MIME content type</returns>
    private string DetermineContentType(string fileName)
    {
        // Get the file extension
        string extension = Path.GetExtension(fileName).ToLowerInvariant();

        // Map common extensions to MIME types
        return extension switch
        {
            ".pdf" => "application/pdf",
            ".jpg" or ".jpeg" => "image/jpeg",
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
            _ => "application/octet-stream", // Default for unknown types
        };
    }

    /// <summary>
    /// Releases nothing; the GraphServiceClient passed to the constructor is not disposed here.
    /// </summary>
    public void Dispose()
    {
    }
}
