#region Directives

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.ChangeTracking;

#endregion

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Core;

/// <summary>
/// Derives from IQueryable&lt;T&gt;, so LINQ queries can be composed directly on the set.
/// </summary>
public interface ICustomDbSet<T> : IQueryable<T> where T : class
{
	/// <summary>
	/// keyValues must be given in the order of the primary key properties.
	/// </summary>
	T Find(params object[] keyValues);

	// the backing EF Core DbSet<T>'s FindAsync returns ValueTask<T> too.
	ValueTask<T> FindAsync(params object[] keyValues);

	/// <summary>
	/// All enumerates every row synchronously, while AllAsync streams the rows.
	/// </summary>
	IEnumerable<T> All();

	IAsyncEnumerable<T> AllAsync();

	IEnumerable<T> Local { get; }

	/// <summary>
	/// Adds the item or updates it, depending on whether it already exists.
	/// </summary>
	void Upsert(T item);

	void UpsertAndSaveChanges(T item);

	// EF Core's DbSet<T>.Add returns EntityEntry<T>, not the entity itself — the return type here mirrors
	// that contract so callers can access the change-tracker entry (e.g. to read the assigned Id).
	EntityEntry<T> Add(T item);
	/// <summary>
	/// Returns a ValueTask, like EF Core's DbSet&lt;T&gt;.AddAsync.
	/// </summary>
	ValueTask<EntityEntry<T>> AddAsync(T item);
	void AddRange(IEnumerable<T> item);

	EntityEntry<T> AddAndSaveChanges(T item);

	void AddRangeAndSaveChanges(IEnumerable<T> item);

	void Update(T entity);

	void UpdateRange(params T[] entities);

	void UpdateAndSaveChanges(T item);

	void Remove(T item);

	void RemoveAndSaveChanges(T item);

	/// <summary>
	/// Removes an entity by its key values instead of by the entity instance.
	/// </summary>
	void Remove(params object[] keyValues);

	void Attach(T item);

	/// <summary>
	/// Returns a detached instance for the given id, and the id may be null.
	/// </summary>
	T Detached(int? id);
}
