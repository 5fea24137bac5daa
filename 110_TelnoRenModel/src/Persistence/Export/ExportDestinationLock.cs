/*
 * Serializes work on the same file path across threads. Acquire resolves the full path, then under
 * a table lock finds or creates that path's entry and counts one more user. It then waits on the
 * entry's one-slot semaphore and returns a holder. Disposing the holder frees the slot at most
 * once, and the last user removes and disposes the entry. Path keys ignore case, so "C:\A.take"
 * and "c:\a.take" share one gate.
 */
namespace TelnoRen.Model.Persistence.Export;

internal static class ExportDestinationLock
{
	private sealed class Entry
	{
		public int Users;

		public readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);
	}

	private sealed class Holder : IDisposable
	{
		private readonly string _key;

		private readonly Entry _entry;

		/// <summary>
		/// Set to 1 on the first Dispose, so later Dispose calls release nothing.
		/// </summary>
		private int _released;

		public Holder(string key, Entry entry)
		{
			_key = key;
			_entry = entry;
		}

		public void Dispose()
		{
			if (Interlocked.Exchange(ref _released, 1) == 0)
			{
				Release(_key, _entry, held: true);
			}
		}
	}

	private static readonly Lock TableLock = new Lock();

	private static readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

	public static IDisposable Acquire(string path)
	{
		string key = Path.GetFullPath(path);
		Entry entry;
		using (TableLock.EnterScope())
		{
			if (!Entries.TryGetValue(key, out entry))
			{
				entry = new Entry();
				Entries.Add(key, entry);
			}
			entry.Users++;
		}
		try
		{
			entry.Gate.Wait();
		}
		catch
		{
			// If the wait fails, the user count is undone without releasing a slot that was never
			// taken.
			Release(key, entry, held: false);
			throw;
		}
		return new Holder(key, entry);
	}

	private static void Release(string key, Entry entry, bool held)
	{
		if (held)
		{
			entry.Gate.Release();
		}
		using (TableLock.EnterScope())
		{
			entry.Users--;
			if (entry.Users == 0)
			{
				Entries.Remove(key);
				entry.Gate.Dispose();
			}
		}
	}
}
