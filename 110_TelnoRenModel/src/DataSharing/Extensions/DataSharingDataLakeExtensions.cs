/*
 * Uploads a local take file to a Data Lake file system under its own file name, replacing any file
 * of that name. It then sets the owner's email and name as metadata, escaping values that metadata
 * cannot carry as they are.
 */
using Azure.Storage.Files.DataLake;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ITakeWithData = TelnoRen.Model.Interfaces.Wrappers.ITakeWithData;

namespace TelnoRen.Model.DataSharing.Extensions;

public static class DataSharingDataLakeExtensions
{
	public static async Task UploadFileAsync(
		this DataLakeFileSystemClient fileSystemClient,
		FileInfo fileInfo,
		ITakeWithData takeWithData,
		CancellationToken cancellationToken = default)
	{
		// Checked before the file is opened, so no content is sent for a take without an owner
		// name and email.
		if (takeWithData?.Entity.Owner is null ||
			string.IsNullOrWhiteSpace(takeWithData.Entity.Owner.Name) ||
			string.IsNullOrWhiteSpace(takeWithData.Entity.Owner.Email))
		{
			throw new InvalidOperationException($"Take file {fileInfo.Name} has no owner name and email, so it is not uploaded to the data lake.");
		}

		var fileClient = fileSystemClient.GetFileClient(fileInfo.Name);
		await using var fileStream = File.OpenRead(fileInfo.FullName);

		// Upload file content.
		await fileClient.UploadAsync(fileStream, overwrite: true, cancellationToken).ConfigureAwait(false);

		var metadata = new Dictionary<string, string>
		{
			["OwnerEmail"] = ToMetadataValue(takeWithData.Entity.Owner.Email),
			["OwnerName"] = ToMetadataValue(takeWithData.Entity.Owner.Name),
		};
		// CancellationToken.None means that, once the content is up, the caller's token cannot
		// stop the metadata step.
		await fileClient.SetMetadataAsync(metadata, cancellationToken: CancellationToken.None).ConfigureAwait(false);
	}

	private static string ToMetadataValue(string value)
	{
		// Printable ASCII without '%' and without leading or trailing spaces passes unchanged.
		// "José" becomes "Jos%C3%A9" and " Ann" becomes "%20Ann".
		var isMetadataSafe = value.All(c => c is >= (char)0x20 and <= (char)0x7E && c != '%') // Allowed chars and not the escape sign
			&& value == value.Trim(' '); // No leading nor trailing spaces

		// Encoding will be done by SDK
		return isMetadataSafe ? value : Uri.EscapeDataString(value);
	}
}
