// Stand-in for Castle.ActiveRecord: session and transaction scopes over NHibernate sessions, one stack of scopes per thread.
using System;
using System.Collections.Generic;
using System.Data;
using NHibernate;
using Castle.ActiveRecord.Framework;

namespace Castle.ActiveRecord
{
    public enum FlushAction { Auto, Never }

    public enum TransactionMode { Inherits, New }

    public enum OnDispose { Commit, Rollback }

    /// <summary>A unit of work: the NHibernate sessions opened in it stay open until it is disposed.</summary>
    public interface ISessionScope : IDisposable
    {
        FlushAction FlushAction { get; }
        bool IsKeyKnown(object key);
        ISession GetSession(object key);
    }

    internal sealed class ThreadScopeInfo : IThreadScopeInfo
    {
        [ThreadStatic] private static Stack<ISessionScope> _stack;

        internal static Stack<ISessionScope> Stack => _stack ??= new Stack<ISessionScope>();

        public ISessionScope GetRegisteredScope() => Stack.Count > 0 ? Stack.Peek() : null;
    }

    public class SessionScope : ISessionScope
    {
        private readonly Dictionary<object, ISession> _sessions = new Dictionary<object, ISession>();
        private bool _disposed;

        public SessionScope() : this(FlushAction.Auto) { }

        public SessionScope(FlushAction flushAction)
        {
            FlushAction = flushAction;
            ThreadScopeInfo.Stack.Push(this);
        }

        /// <summary>The innermost scope of this thread, or null.</summary>
        public static ISessionScope Current => ThreadScopeInfo.Stack.Count > 0 ? ThreadScopeInfo.Stack.Peek() : null;

        public FlushAction FlushAction { get; }

        public bool IsKeyKnown(object key) => _sessions.ContainsKey(key);

        public virtual ISession GetSession(object key)
        {
            if (!_sessions.TryGetValue(key, out var session))
            {
                session = ((ISessionFactory)key).OpenSession();
                session.FlushMode = FlushAction == FlushAction.Never ? FlushMode.Manual : FlushMode.Auto;
                _sessions[key] = session;
            }
            return session;
        }

        protected void AddSession(object key, ISession session) => _sessions[key] = session;

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try
            {
                OnDisposing();
            }
            finally
            {
                var stack = ThreadScopeInfo.Stack;
                if (stack.Count > 0 && ReferenceEquals(stack.Peek(), this)) stack.Pop();
                foreach (var pair in _sessions)
                    if (OwnsSession(pair.Key)) pair.Value.Dispose();
                _sessions.Clear();
            }
        }

        /// <summary>Whether the session for <paramref name="key"/> was opened by this scope (and is closed with it).</summary>
        protected virtual bool OwnsSession(object key) => true;

        /// <summary>Flushes the sessions unless the scope was opened with FlushAction.Never.</summary>
        protected virtual void OnDisposing()
        {
            if (FlushAction == FlushAction.Auto)
                foreach (var s in _sessions.Values)
                    if (s.IsOpen) s.Flush();
        }
    }

    /// <summary>
    /// A scope whose work runs in a database transaction: committed when disposed unless rolled back by vote
    /// (or OnDispose.Rollback). TransactionMode.Inherits joins the sessions of the enclosing scope.
    /// </summary>
    public class TransactionScope : SessionScope
    {
        private readonly ISessionScope _parent;
        private readonly TransactionMode _mode;
        private readonly IsolationLevel _isolation;
        private readonly OnDispose _onDispose;
        private readonly List<ITransaction> _transactions = new List<ITransaction>();
        private readonly HashSet<object> _inherited = new HashSet<object>();
        private bool _rollback;

        public TransactionScope() : this(TransactionMode.Inherits, IsolationLevel.Unspecified, OnDispose.Commit) { }

        public TransactionScope(OnDispose onDispose) : this(TransactionMode.Inherits, IsolationLevel.Unspecified, onDispose) { }

        public TransactionScope(TransactionMode mode, IsolationLevel isolation, OnDispose onDispose)
            : base(FlushAction.Auto)
        {
            _parent = ThreadScopeInfo.Stack.Count > 1 ? ThreadScopeInfo.Stack.ToArray()[1] : null;
            _mode = mode;
            _isolation = isolation;
            _onDispose = onDispose;
        }

        public void VoteRollBack() => _rollback = true;

        public void VoteCommit() => _rollback = false;

        public override ISession GetSession(object key)
        {
            if (IsKeyKnown(key)) return base.GetSession(key);
            ISession session;
            if (_mode == TransactionMode.Inherits && _parent != null)
            {
                session = _parent.GetSession(key);
                _inherited.Add(key);
                if (session.GetCurrentTransaction()?.IsActive == true)
                {
                    AddSession(key, session);
                    return session;
                }
            }
            else
            {
                session = ((ISessionFactory)key).OpenSession();
            }
            AddSession(key, session);
            _transactions.Add(_isolation == IsolationLevel.Unspecified ? session.BeginTransaction() : session.BeginTransaction(_isolation));
            return session;
        }

        protected override void OnDisposing()
        {
            var commit = !_rollback && _onDispose == OnDispose.Commit;
            foreach (var tx in _transactions)
            {
                if (!tx.IsActive) continue;
                if (commit) tx.Commit(); else tx.Rollback();
                tx.Dispose();
            }
            _transactions.Clear();
        }

        /// <summary>Sessions of the enclosing scope stay open for it.</summary>
        protected override bool OwnsSession(object key) => !_inherited.Contains(key);
    }
}
