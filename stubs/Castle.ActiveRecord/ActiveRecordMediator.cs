// Stand-in for Castle.ActiveRecord: the session factory holder and the base class of the persistent entities.
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Castle.ActiveRecord.Framework;

namespace Castle.ActiveRecord
{
    internal sealed class SessionFactoryHolder : ISessionFactoryHolder
    {
        private readonly ISessionFactory _factory;

        public SessionFactoryHolder(ISessionFactory factory) { _factory = factory; }

        public IThreadScopeInfo ThreadScopeInfo { get; } = new ThreadScopeInfo();

        public ISessionFactory GetSessionFactory(Type type) => _factory;

        public ISession CreateSession(Type type)
        {
            var scope = ThreadScopeInfo.GetRegisteredScope();
            return scope != null ? scope.GetSession(_factory) : _factory.OpenSession();
        }

        /// <summary>Closes a session that no scope holds.</summary>
        public void ReleaseSession(ISession session)
        {
            var scope = ThreadScopeInfo.GetRegisteredScope();
            if (scope != null && scope.IsKeyKnown(_factory) && ReferenceEquals(scope.GetSession(_factory), session)) return;
            session.Flush();
            session.Dispose();
        }

        public void Dispose() => _factory.Dispose();
    }

    public static class ActiveRecordMediator
    {
        internal static ISessionFactoryHolder Holder { get; set; }

        public static ISessionFactoryHolder GetSessionFactoryHolder() =>
            Holder ?? throw new ActiveRecordException("ActiveRecordStarter.Initialize was not called");

        internal static T Execute<T>(Type type, Func<ISession, T> work)
        {
            var holder = GetSessionFactoryHolder();
            var session = holder.CreateSession(type);
            try
            {
                return work(session);
            }
            finally
            {
                holder.ReleaseSession(session);
            }
        }
    }

    /// <summary>Base of the persistent classes: saves and deletes itself through the current session.</summary>
    [Serializable]
    public abstract class ActiveRecordBase
    {
        public virtual void Save() => ActiveRecordMediator.Execute(GetType(), s => { s.SaveOrUpdate(this); return 0; });

        public virtual void SaveAndFlush() => ActiveRecordMediator.Execute(GetType(), s => { s.SaveOrUpdate(this); s.Flush(); return 0; });

        public virtual void Create() => ActiveRecordMediator.Execute(GetType(), s => { s.Save(this); return 0; });

        public virtual void CreateAndFlush() => ActiveRecordMediator.Execute(GetType(), s => { s.Save(this); s.Flush(); return 0; });

        public virtual void Update() => ActiveRecordMediator.Execute(GetType(), s => { s.Update(this); return 0; });

        public virtual void Delete() => ActiveRecordMediator.Execute(GetType(), s => { s.Delete(this); return 0; });

        public virtual void Refresh() => ActiveRecordMediator.Execute(GetType(), s => { s.Refresh(this); return 0; });
    }

    [Serializable]
    public abstract class ActiveRecordBase<T> : ActiveRecordBase where T : class
    {
        public static T[] FindAll() =>
            ActiveRecordMediator.Execute(typeof(T), s => s.CreateCriteria(typeof(T)).List<T>().ToArray());

        public static T[] FindAll(params ICriterion[] criteria) =>
            ActiveRecordMediator.Execute(typeof(T), s =>
            {
                var c = s.CreateCriteria(typeof(T));
                foreach (var criterion in criteria) c.Add(criterion);
                return c.List<T>().ToArray();
            });

        public static T FindFirst(params ICriterion[] criteria) =>
            ActiveRecordMediator.Execute(typeof(T), s =>
            {
                var c = s.CreateCriteria(typeof(T));
                foreach (var criterion in criteria) c.Add(criterion);
                return c.SetMaxResults(1).List<T>().FirstOrDefault();
            });

        /// <summary>The entity with primary key <paramref name="id"/>; throws NotFoundException when there is none.</summary>
        public static T Find(object id) =>
            TryFind(id) ?? throw new NotFoundException($"Could not find {typeof(T).Name} with id {id}");

        public static T TryFind(object id) => ActiveRecordMediator.Execute(typeof(T), s => s.Get<T>(id));

        public static bool Exists(object id) => TryFind(id) != null;
    }

    public class NotFoundException : ActiveRecordException
    {
        public NotFoundException(string message) : base(message) { }
    }
}
