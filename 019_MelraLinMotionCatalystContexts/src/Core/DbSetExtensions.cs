using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;

namespace MelraLin.MotionCatalyst.Contexts.Core
{
    public static class DbSetExtensions
    {
        // Cache compiled factory delegates per type so we don't rebuild expression trees repeatedly
        private static readonly ConcurrentDictionary<Type, Delegate> Cache = new();

        /// <summary>
        /// The stub has only Id set and is attached as Unchanged, so a save writes none of its
        /// other columns.
        /// </summary>
        public static TType? Detached<TType>(this DbSet<TType> dbSet, int? id) where TType : class
        {
            if (id == null) return default(TType?);

            // retrieve or build a factory delegate Func<int, TType>
            if (!Cache.TryGetValue(typeof(TType), out var del))
            {
                // Build expression: p => new TType { Id = p }
                var pParam = Expression.Parameter(typeof(int));
                // GetProperty("Id") throws when building the expression if the type has no Id
                // property.
                var body = Expression.MemberInit(
                    Expression.New(typeof(TType)),
                    Expression.Bind(typeof(TType).GetProperty("Id")!, Expression.Convert(pParam, typeof(int))));
                var lambda = Expression.Lambda<Func<int, TType>>(body, pParam).Compile();
                del = lambda;
                // Two threads may both build a delegate; the last write wins, and any of them
                // works.
                Cache[typeof(TType)] = del;
            }

            var entity = ((Func<int, TType>)del)(id.Value);

            // Attach to context so later logic can upsert/modify navigation
            dbSet.Attach(entity);
            return entity;
        }
    }
}
