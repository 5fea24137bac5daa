// Stand-in for Castle.ActiveRecord: an HQL query with positional '?' parameters, run in the current session.
using System;
using System.Linq;
using System.Text;
using Castle.ActiveRecord;

namespace Castle.ActiveRecord.Queries
{
    public class SimpleQuery<T>
    {
        private readonly string _hql;
        private readonly object[] _parameters;

        public SimpleQuery(string hql, params object[] positionalParameters)
        {
            _hql = hql ?? throw new ArgumentNullException(nameof(hql));
            _parameters = positionalParameters ?? Array.Empty<object>();
        }

        public T[] Execute() =>
            ActiveRecordMediator.Execute(typeof(T), s =>
            {
                var query = s.CreateQuery(ToNamedParameters(_hql));
                for (var i = 0; i < _parameters.Length; i++)
                    query.SetParameter("p" + i, _parameters[i]);
                return query.List<T>().ToArray();
            });

        /// <summary>NHibernate takes named parameters: the n-th '?' outside quotes becomes ':pn'.</summary>
        private static string ToNamedParameters(string hql)
        {
            var sb = new StringBuilder(hql.Length + 8);
            var n = 0;
            var inQuote = false;
            foreach (var ch in hql)
            {
                if (ch == '\'') inQuote = !inQuote;
                if (ch == '?' && !inQuote) sb.Append(":p").Append(n++);
                else sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}
