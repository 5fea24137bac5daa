using System;
using System.Threading;

namespace MelraLin.Utils.Extensions
{
	/// <summary>
	/// Each helper enters the lock in its constructor and exits it in Dispose. Used with using,
	/// enter and exit stay balanced even when the body throws.
	/// </summary>
	public static class ReaderWriterLockSlimExtensions
	{
		/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
		/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
		public static ReadLockHelper ReadLock(this ReaderWriterLockSlim readerWriterLock)
		{
			// The lock is already held when this returns, and the result must be disposed exactly
			// once.
			return new ReadLockHelper(readerWriterLock);
		}

		/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
		/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
		public static UpgradeableReadLockHelper UpgradableReadLock(this ReaderWriterLockSlim readerWriterLock)
		{
			return new UpgradeableReadLockHelper(readerWriterLock);
		}

		/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
		/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
		public static WriteLockHelper WriteLock(this ReaderWriterLockSlim readerWriterLock)
		{
			// Unless the lock was created with recursion support, a second write lock on the same
			// thread throws LockRecursionException.
			return new WriteLockHelper(readerWriterLock);
		}


		/// <summary>
		///   <para>Use this struct with the "using" keyword to release read locks using syntax sugar if your enter/exit read locks in the same function. For cases when you aren't in the same function, you can use this helper struct's ctor directly.</para>
		/// </summary>
		public readonly struct ReadLockHelper : IDisposable
		{
			/// <summary>
			/// Copies of the struct share this reference, so disposing two copies exits the lock
			/// twice.
			/// </summary>
			private readonly ReaderWriterLockSlim _readerWriterLock;

			/// <summary>
			/// Constructs helper. Calls readerWriterLock.EnterReadLock().
			/// </summary>
			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
			public ReadLockHelper(ReaderWriterLockSlim readerWriterLock)
			{
				// Enter comes before the field is stored. If Enter throws, no helper exists and no
				// exit is attempted.
				readerWriterLock.EnterReadLock();
				_readerWriterLock = readerWriterLock;
			}

			/// <summary>
			/// Calls _readerWriterLock.ExitReadLock().
			/// </summary>
			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
			public void Dispose()
			{
				// On default(ReadLockHelper) the field is null, and this throws
				// NullReferenceException.
				_readerWriterLock.ExitReadLock();
			}
		}

		/// <summary>
		///   <para>Use this struct with the "using" keyword to release upgradable read locks using syntax sugar if your enter/exit the upgradable read lock or it's write lock in the same function. For cases when you aren't in the same function, you can use this helper struct's ctor directly. Note that you can not enter a read lock in this type of lock.</para>
		/// </summary>
		/// <seealso cref="WriteLockHelper"/>
		public readonly struct UpgradeableReadLockHelper : IDisposable
		{
			private readonly ReaderWriterLockSlim _readerWriterLock;

			/// <summary>
			/// Constructs helper. Calls readerWriterLock.EnterUpgradeableReadLock().
			/// </summary>
			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
			public UpgradeableReadLockHelper(ReaderWriterLockSlim readerWriterLock)
			{
				// Only one thread at a time can hold upgradeable mode, though plain readers may
				// run alongside it.
				readerWriterLock.EnterUpgradeableReadLock();
				_readerWriterLock = readerWriterLock;
			}

			/// <summary>
			/// Calls _readerWriterLock.ExitUpgradeableReadLock().
			/// </summary>
			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
			public void Dispose()
			{
				_readerWriterLock.ExitUpgradeableReadLock();
			}

			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Creates new write lock helper</exception>
			/// <inheritdoc cref="WriteLockHelper(System.Threading.ReaderWriterLockSlim)" />
			public WriteLockHelper WriteLock()
			{
				// Upgrades to write while this helper still holds upgradeable mode. Dispose the
				// returned write helper before this one.
				return new WriteLockHelper(_readerWriterLock);
			}

		}

		/// <summary>
		///   <para>Use this struct with the "using" keyword to release write locks using syntax sugar if your entered the write lock in the same function. For cases when you aren't in the same function, you can use this helper struct's ctor directly. Note that you can only enter an upgradable read lock during this type of lock.</para>
		/// </summary>
		/// <seealso cref="UpgradeableReadLockHelper"/>
		public readonly struct WriteLockHelper : IDisposable
		{
			private readonly ReaderWriterLockSlim _readerWriterLock;

			/// <summary>
			/// Constructs helper. Calls readerWriterLock.EnterWriteLock().
			/// </summary>
			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
			public WriteLockHelper(ReaderWriterLockSlim readerWriterLock)
			{
				// Blocks until all readers have left and no other thread holds upgradeable mode.
				readerWriterLock.EnterWriteLock();
				_readerWriterLock = readerWriterLock;
			}

			/// <summary>
			/// Calls _readerWriterLock.ExitWriteLock().
			/// </summary>
			/// <exception cref="System.Threading.LockRecursionException">Releasing an exited lock causes System.Threading.LockRecursionException</exception>
			/// <exception cref="System.Threading.SynchronizationLockException">Leaving a lock that was not entered first causes System.Threading.SynchronizationLockException</exception>
			public void Dispose()
			{
				// Must run on the thread that entered, because ReaderWriterLockSlim has thread
				// affinity.
				_readerWriterLock.ExitWriteLock();
			}
		}
	}
}
