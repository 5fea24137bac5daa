/*
 * Exposes the part of an EF Core context that callers need: change-tracker entries, the database
 * facade, and synchronous or asynchronous saving, with both synchronous and asynchronous disposal.
 */
#region Directives

using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;

#endregion

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Core;

public interface IDbContext : IDisposable, IAsyncDisposable
{
	#region Methods

	EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
	EntityEntry Entry(object entity);

	DatabaseFacade Database { get; }

	int SaveChanges();

	Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

	#endregion
}
