// Stand-in for Castle.ActiveRecord: the framework interfaces (session factory holder, per-thread scope registry).
using System;
using NHibernate;

namespace Castle.ActiveRecord.Framework
{
    public interface ISessionFactoryHolder : IDisposable
    {
        IThreadScopeInfo ThreadScopeInfo { get; }
        ISessionFactory GetSessionFactory(Type type);
        /// <summary>A session of the current scope, or a new session when no scope is open.</summary>
        ISession CreateSession(Type type);
        void ReleaseSession(ISession session);
    }

    public interface IThreadScopeInfo
    {
        ISessionScope GetRegisteredScope();
    }
}
