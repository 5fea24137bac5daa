// Stand-in for Castle.ActiveRecord: the NHibernate settings given to ActiveRecordStarter.
using System;
using System.Collections.Generic;

namespace Castle.ActiveRecord.Framework.Config
{
    /// <summary>Where ActiveRecord takes its NHibernate settings from.</summary>
    public interface IConfigurationSource
    {
        IDictionary<string, string> GetConfiguration(Type root);
        bool Debug { get; }
    }

    /// <summary>NHibernate settings given in code, per root type (ActiveRecordBase for all).</summary>
    public class InPlaceConfigurationSource : IConfigurationSource
    {
        private readonly Dictionary<Type, IDictionary<string, string>> _configurations = new Dictionary<Type, IDictionary<string, string>>();

        public bool Debug { get; private set; }

        public void SetDebugFlag(bool isDebug) => Debug = isDebug;

        public void Add(Type root, IDictionary<string, string> properties) => _configurations[root] = properties;

        public IDictionary<string, string> GetConfiguration(Type root) =>
            _configurations.TryGetValue(root, out var c) ? c
            : _configurations.TryGetValue(typeof(ActiveRecordBase), out c) ? c
            : null;
    }
}
