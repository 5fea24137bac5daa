using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Reflection;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace MelraLin.MotionCatalyst.Contexts.Core;

/// <summary>
/// Wraps a DbSet and adds helpers that save at once through the owning context.
/// </summary>
public sealed class CustomDbSet<T> : ICustomDbSet<T> where T : class
{

    private readonly DbSet<T> _dbSet;
    private readonly IDbContext _context;

    // Context
    public CustomDbSet(IDbContext context, DbSet<T> dbSet)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(dbSet);
        _context = context;
        _dbSet = dbSet;
    }

    // IQueryable
    public Type ElementType => _dbSet.AsQueryable().ElementType;
    public Expression Expression => _dbSet.AsQueryable().Expression;
    public IQueryProvider Provider => _dbSet.AsQueryable().Provider;

    // Misc
    public IEnumerable<T> Local => _dbSet.Local;

    // Enumeration
    public IEnumerator<T> GetEnumerator() => _dbSet.AsQueryable().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _dbSet.AsEnumerable().GetEnumerator();

    // Upsert
    public void Upsert(T item)
    {
        // Locate the [Key]-attributed property via reflection
        PropertyInfo keyProp = typeof(T)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() is not null)
            ?? throw new InvalidOperationException(
                $"No property with [Key] attribute was found on type '{typeof(T).Name}'.");

        // The key must be the first public instance property marked [Key]; a composite key is not
        // supported.
        object? keyValue = keyProp.GetValue(item);

        // Default value for the key's type (null for reference types, 0 for int, etc.)
        object? defaultValue = keyProp.PropertyType.IsValueType
            ? Activator.CreateInstance(keyProp.PropertyType)
            : null;

        // Key not set → treat as a new entity
        if (Equals(keyValue, defaultValue))
        {
            // A default key, such as 0 for int, means the row has never been stored, so no lookup
            // is made.
            Add(item);
            return;
        }

        // Key set → attempt lookup; update if found, add if not
        T? existing = Find(keyValue);
        if (existing is not null)
        {
            // A tracked instance other than item with the same key is detached so Update can track item.
            if (!ReferenceEquals(existing, item))
            {
                _dbSet.Entry(existing).State = EntityState.Detached;
            }
            Update(item);
        }
        else
        {
            Add(item);
        }
    }

    /// <summary>
    /// Each ...AndSaveChanges method commits everything the context tracks, not only this item.
    /// </summary>
    public void UpsertAndSaveChanges(T item)
    {
        Upsert(item);
        _context.SaveChanges();
    }

    // Create
    public EntityEntry<T> Add(T item)
    {
        return _dbSet.Add(item);
    }

    public ValueTask<EntityEntry<T>> AddAsync(T item)
    {
        return _dbSet.AddAsync(item);
    }
    public void AddRange(IEnumerable<T> item)
    {
        _dbSet.AddRange(item);
    }

    public EntityEntry<T> AddAndSaveChanges(T item)
    {
        EntityEntry<T> entry = Add(item);
        _context.SaveChanges();
        return entry;
    }

    public void AddRangeAndSaveChanges(IEnumerable<T> item)
    {
        _dbSet.AddRange(item);
        _context.SaveChanges();
    }

    // Read
    public T? Find(params object?[]? keyValues)
    {
        return _dbSet.Find(keyValues);
    }

    public ValueTask<T?> FindAsync(params object?[]? keyValues)
    {
        return _dbSet.FindAsync(keyValues);
    }

    public IEnumerable<T> All()
    {
        return _dbSet.AsEnumerable();
    }

    public IAsyncEnumerable<T> AllAsync()
    {
        return _dbSet.AsAsyncEnumerable();
    }

    // Delete
    public void Remove(T item)
    {
        _dbSet.Remove(item);
    }

    public void RemoveAndSaveChanges(T item)
    {
        Remove(item);
        _context.SaveChanges();
    }

    /// <summary>
    /// A key with no matching row is ignored and throws nothing.
    /// </summary>
    public void Remove(params object?[]? keyValues)
    {
        T? entity = Find(keyValues);
        if (entity is not null)
        {
            Remove(entity);
        }
    }

    // Update
    public void Update(T entity)
    {
        _dbSet.Update(entity);
    }

    public void UpdateRange(params T[] entities)
    {
        _dbSet.UpdateRange(entities);
    }

    public void UpdateAndSaveChanges(T item)
    {
        Update(item);
        _context.SaveChanges();
    }

    // Attach an entity to be tracked without necessarily setting its state
    public void Attach(T entity)
    {
        _dbSet.Attach(entity);
    }

    // Detached: returns a stub entity of T with its Id set, attached to the context. Useful for assigning to FK nav properties without forcing a DB lookup.
    public T Detached(int? id)
    {
        return DbSetExtensions.Detached(_dbSet, id);
    }
}
