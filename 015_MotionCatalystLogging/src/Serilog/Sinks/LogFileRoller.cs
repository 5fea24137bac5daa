using System.IO;
using System.Text.RegularExpressions;

namespace MotionCatalyst.Logging.Serilog.Sinks;

/// <summary>
/// Static helper that encapsulates the three small concerns the sink core needs
/// at rollover time:
///
/// <list type="number">
///   <item>Finding the next free <c>.&lt;datestamp&gt;.&lt;N&gt;.&lt;ext&gt;</c> sequence for the active file's date.</item>
///   <item>Renaming the active file to that backup path.</item>
///   <item>Enforcing a total file-count retention cap across all dates.</item>
/// </list>
/// </summary>
static class LogFileRoller
{
	/// <summary>
	/// Computes the next free numeric suffix for a given date stamp.
	///
	/// <para>
	/// Returns <c>0</c> when no backup with this date exists yet — meaning the
	/// backup path is the bare <c>&lt;prefix&gt;.&lt;dateStamp&gt;&lt;ext&gt;</c>
	/// name. Returns <c>N+1</c> when backups already exist with suffixes
	/// <c>1..N</c> for this date — meaning the new backup goes at
	/// <c>&lt;prefix&gt;.&lt;dateStamp&gt;.&lt;N+1&gt;&lt;ext&gt;</c>.
	/// </para>
	///
	/// <para>
	/// Complexity: O(n) over the directory listing.
	/// </para>
	/// </summary>
	public static int FindNextDateSequence(
		string directory, string prefix, string extension, string dateStamp)
	{
		if (!Directory.Exists(directory)) return 0;

		// The bare dated backup is tracked on its own because the numbered regex below never
		// matches it.
		bool baseExists = File.Exists(Path.Combine(directory, prefix + "." + dateStamp + extension));

		// The prefix, date and extension are escaped, so dots in them match only literal dots.
		var regex = new Regex(
			@"^" + Regex.Escape(prefix) + @"\." + Regex.Escape(dateStamp) + @"\.(\d+)" + Regex.Escape(extension) + @"$",
			RegexOptions.IgnoreCase);

		int maxSeen = 0;
		bool enumerationFailed = false;
		try
		{
			foreach (var path in Directory.EnumerateFiles(directory))
			{
				var name = Path.GetFileName(path);
				var m = regex.Match(name);
				if (!m.Success) continue;
				// Non-numeric or overflowing suffixes fail TryParse and are ignored rather than
				// aborting the scan.
				if (int.TryParse(m.Groups[1].Value, out int n) && n > maxSeen)
					maxSeen = n;
			}
		}
		catch (Exception)
		{
			// If we couldn't enumerate the directory (permissions, transient I/O
			// error) we can't safely assume the bare base backup is free.
			// Treat this the same as "base exists" so we bump to .1 on retry.
			enumerationFailed = true;
		}

		// A zero result means the bare dated name is free. For example, if app.20260519.txt exists
		// with no numbered siblings this returns 1; if .1 and .3 exist it returns 4, so gaps are
		// never refilled.
		return maxSeen == 0 && !baseExists && !enumerationFailed ? 0 : maxSeen + 1;
	}

	/// <summary>
	/// Renames the active file to its numbered backup position. Returns the
	/// backup path on success; <c>null</c> on failure (e.g. another process
	/// holds the file open and the move fails).
	/// </summary>
	public static string? RollToDateBackup(
		string activeFilePath, string prefix, string extension, string dateStamp)
	{
		// With no active file there is nothing to roll, so no backup name is reserved.
		if (!File.Exists(activeFilePath)) return null;

		string directory = Path.GetDirectoryName(activeFilePath)!;
		int n = FindNextDateSequence(directory, prefix, extension, dateStamp);

		// This must mirror the naming in FindNextDateSequence, or the next call would pick a
		// sequence that collides or skips.
		string backupPath = n == 0
			? Path.Combine(directory, prefix + "." + dateStamp + extension)
			: Path.Combine(directory, $"{prefix}.{dateStamp}.{n}{extension}");

		try
		{
			File.Move(activeFilePath, backupPath);
			return backupPath;
		}
		catch (Exception)
		{
			// A failed move leaves the active file in place; the caller gets null and must decide
			// whether to keep writing.
			return null;
		}
	}

	/// <summary>
	/// Enforces the file-count retention cap across all backups in the directory.
	/// Counts every matching file regardless of date, sorts oldest-first by
	/// (date, sequence), and deletes from the front until the total is at or
	/// below <paramref name="maxBackups"/>.
	///
	/// <para>
	/// Silently no-ops if the directory doesn't exist or no backups match. Per-
	/// file delete failures are swallowed (locked file, AV scanner, etc.).
	/// </para>
	/// </summary>
	public static void EnforceRetention(
		string directory, string prefix, string extension, int maxBackups)
	{
		// A negative cap disables retention entirely instead of deleting everything.
		if (!Directory.Exists(directory) || maxBackups < 0) return;

		// Match both bare-base (.YYYYMMDD.ext) and .N (.YYYYMMDD.N.ext) forms.
		// Group 1 = date, optional group 2 = sequence (absent for date-0).
		var pattern = new Regex(
			@"^" + Regex.Escape(prefix) + @"\.(\d{8})(?:\.(\d+))?" + Regex.Escape(extension) + @"$",
			RegexOptions.IgnoreCase);

		try
		{
			var backups = Directory.EnumerateFiles(directory)
				.Select(f => new { Path = f, Match = pattern.Match(Path.GetFileName(f)) })
				.Where(x => x.Match.Success)
				.OrderBy(x => x.Match.Groups[1].Value)
					.ThenBy(x => x.Match.Groups[2].Success && int.TryParse(x.Match.Groups[2].Value, out int n) ? n : 0)
				.Select(x => x.Path)
				.ToList();

			// For example, 17 backups with a cap of 14 gives excess 3, so the three oldest are
			// deleted. A cap of 0 deletes every backup.
			int excess = backups.Count - maxBackups;
			if (excess <= 0) return;

			for (int i = 0; i < excess; i++)
			{
				// A failed delete is not retried, so the count can stay above the cap until the
				// next call.
				try { File.Delete(backups[i]); }
				catch (Exception) { /* skip this file */ }
			}
		}
		catch (Exception)
		{
			// Directory listing failed outright; silently no-op.
		}
	}
}
