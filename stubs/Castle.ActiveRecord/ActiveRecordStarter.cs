// Stand-in for Castle.ActiveRecord: initialization. The attributed classes become NHibernate hbm mappings; NHibernate does
// the persistence (sessions, schema, queries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using NHibernate.Cfg;
using Castle.ActiveRecord.Framework.Config;
using NHibernate.Tool.hbm2ddl;

namespace Castle.ActiveRecord
{
    public static class ActiveRecordStarter
    {
        private static readonly object Gate = new object();

        public static bool IsInitialized { get; private set; }

        internal static Configuration Configuration { get; private set; }

        /// <summary>Maps every [ActiveRecord] class of <paramref name="assembly"/> and builds the session factory.</summary>
        public static void Initialize(Assembly assembly, IConfigurationSource source) =>
            Initialize(source, assembly.GetTypes().Where(t => t.GetCustomAttribute<ActiveRecordAttribute>(false) != null).ToArray());

        public static void Initialize(IConfigurationSource source, params Type[] types)
        {
            lock (Gate)
            {
                if (IsInitialized)
                    throw new ActiveRecordException("You can't invoke ActiveRecordStarter.Initialize more than once");
                var properties = source.GetConfiguration(typeof(ActiveRecordBase))
                                 ?? throw new ActiveRecordException("No configuration for ActiveRecordBase");
                var cfg = new Configuration();
                foreach (var p in properties)
                {
                    // The ByteCode.Castle proxy factory of the NHibernate 2/3 era is built into NHibernate now.
                    if (p.Key.EndsWith("proxyfactory.factory_class", StringComparison.Ordinal)) continue;
                    cfg.SetProperty(p.Key.StartsWith("hibernate.", StringComparison.Ordinal) ? p.Key.Substring(10) : p.Key, p.Value);
                }
                // Entities of this generation have non-virtual members; lazy classes are then mapped eagerly (see HbmWriter).
                cfg.SetProperty(NHibernate.Cfg.Environment.UseProxyValidator, "false");
                foreach (var type in types)
                {
                    var xml = HbmWriter.Write(type);
                    if (source.Debug)
                        File.WriteAllText(type.Name + ".hbm.xml", xml);
                    cfg.AddXmlString(xml);
                }
                Configuration = cfg;
                ActiveRecordMediator.Holder = new SessionFactoryHolder(cfg.BuildSessionFactory());
                IsInitialized = true;
            }
        }

        /// <summary>Creates the tables of the mapped classes in the configured database.</summary>
        public static void CreateSchema()
        {
            EnsureInitialized();
            new SchemaExport(Configuration).Create(false, true);
        }

        /// <summary>Writes the DDL of the mapped classes to <paramref name="fileName"/>.</summary>
        public static void GenerateCreationScripts(string fileName)
        {
            EnsureInitialized();
            new SchemaExport(Configuration).SetOutputFile(fileName).Create(false, false);
        }

        /// <summary>Forgets the mappings and the session factory so that Initialize can run again.</summary>
        public static void ResetInitializationFlag()
        {
            lock (Gate)
            {
                ActiveRecordMediator.Holder?.Dispose();
                ActiveRecordMediator.Holder = null;
                Configuration = null;
                IsInitialized = false;
            }
        }

        private static void EnsureInitialized()
        {
            if (!IsInitialized) throw new ActiveRecordException("ActiveRecordStarter.Initialize was not called");
        }
    }

    public class ActiveRecordException : Exception
    {
        public ActiveRecordException(string message) : base(message) { }
        public ActiveRecordException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Writes the hbm.xml mapping of one attributed class.</summary>
    internal static class HbmWriter
    {
        public static string Write(Type type)
        {
            var ar = type.GetCustomAttribute<ActiveRecordAttribute>(false) ?? new ActiveRecordAttribute();
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Concat(BaseMappedProperties(type)).ToList();
            // A lazy class needs proxiable (virtual) members; otherwise it is loaded eagerly.
            var lazy = ar.Lazy && props.All(p => p.GetMethod == null || (p.GetMethod.IsVirtual && !p.GetMethod.IsFinal));
            var sb = new StringBuilder();
            sb.Append("<hibernate-mapping xmlns=\"urn:nhibernate-mapping-2.2\" auto-import=\"true\" default-access=\"property\">");
            sb.Append($"<class name=\"{A(type.AssemblyQualifiedName)}\" table=\"{A(Table(ar.Table ?? type.Name))}\" lazy=\"{B(lazy)}\">");
            var oneToOneName = props.FirstOrDefault(p => p.GetCustomAttribute<OneToOneAttribute>() != null)?.Name;
            var pk = props.FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
            if (pk == null) throw new ActiveRecordException($"{type.Name} has no [PrimaryKey] property");
            var pka = pk.GetCustomAttribute<PrimaryKeyAttribute>();
            sb.Append($"<id name=\"{pk.Name}\" column=\"{A(Col(pka.Column ?? pk.Name))}\"><generator class=\"{Generator(pka.Generator)}\">");
            if (pka.Generator == PrimaryKeyType.Foreign && oneToOneName != null)
                sb.Append($"<param name=\"property\">{oneToOneName}</param>");
            sb.Append("</generator></id>");
            foreach (var p in props.Where(p => p != pk))
                WriteMember(sb, p, "", pka.Generator == PrimaryKeyType.Foreign);
            sb.Append("</class></hibernate-mapping>");
            return sb.ToString();
        }

        private static IEnumerable<PropertyInfo> BaseMappedProperties(Type type)
        {
            // Mapped members declared on a non-ActiveRecord base class (entity base classes) belong to the class's table.
            for (var b = type.BaseType; b != null && b != typeof(object); b = b.BaseType)
            {
                if (b == typeof(ActiveRecordBase) || b.IsGenericType && b.GetGenericTypeDefinition() == typeof(ActiveRecordBase<>)
                    || b.GetCustomAttribute<ActiveRecordAttribute>(false) != null)
                    yield break;
                foreach (var p in b.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    yield return p;
            }
        }

        private static void WriteMember(StringBuilder sb, PropertyInfo p, string prefix, bool sharedPrimaryKey)
        {
            if (p.GetCustomAttribute<PropertyAttribute>() is { } pa)
            {
                sb.Append($"<property name=\"{p.Name}\" column=\"{A(Col(prefix + (pa.Column ?? p.Name)))}\"");
                if (pa.ColumnType != null) sb.Append($" type=\"{A(pa.ColumnType)}\"");
                sb.Append("/>");
            }
            else if (p.GetCustomAttribute<BelongsToAttribute>() is { } bt)
            {
                sb.Append($"<many-to-one name=\"{p.Name}\" column=\"{A(Col(bt.Column ?? p.Name))}\" class=\"{A((bt.Type ?? p.PropertyType).AssemblyQualifiedName)}\" cascade=\"{Cascade(bt.Cascade)}\"/>");
            }
            else if (p.GetCustomAttribute<OneToOneAttribute>() is { } oo)
            {
                sb.Append($"<one-to-one name=\"{p.Name}\" class=\"{A((oo.MapType ?? p.PropertyType).AssemblyQualifiedName)}\" cascade=\"{Cascade(oo.Cascade)}\"");
                if (sharedPrimaryKey) sb.Append(" constrained=\"true\"");
                if (oo.Fetch != FetchEnum.Unspecified) sb.Append($" fetch=\"{(oo.Fetch == FetchEnum.Join ? "join" : "select")}\"");
                sb.Append("/>");
            }
            else if (p.GetCustomAttribute<NestedAttribute>() is { } na)
            {
                var mapType = na.MapType ?? p.PropertyType;
                sb.Append($"<component name=\"{p.Name}\" class=\"{A(mapType.AssemblyQualifiedName)}\">");
                foreach (var np in mapType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    WriteMember(sb, np, prefix + (na.ColumnPrefix ?? ""), false);
                sb.Append("</component>");
            }
            else if (p.GetCustomAttribute<HasManyAttribute>() is { } hm)
            {
                var many = hm as HasAndBelongsToManyAttribute;
                var kind = hm.Index != null ? "list" : hm.RelationType == RelationType.Set ? "set" : "bag";
                sb.Append($"<{kind} name=\"{p.Name}\" lazy=\"{B(hm.Lazy)}\" inverse=\"{B(hm.Inverse)}\" cascade=\"{Cascade(hm.Cascade)}\" batch-size=\"{Math.Max(1, hm.BatchSize)}\"");
                if (hm.Table != null) sb.Append($" table=\"{A(Table(hm.Table))}\"");
                if (hm.CollectionType != null) sb.Append($" collection-type=\"{A(hm.CollectionType.AssemblyQualifiedName)}\"");
                sb.Append($"><key column=\"{A(Col(hm.ColumnKey))}\"/>");
                if (hm.Index != null) sb.Append($"<index column=\"{A(Col(hm.Index))}\"/>");
                var element = hm.MapType ?? (p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : typeof(object));
                if (many != null)
                    sb.Append($"<many-to-many class=\"{A(element.AssemblyQualifiedName)}\" column=\"{A(Col(many.ColumnRef))}\"/>");
                else if (hm.Element != null)
                    sb.Append($"<element column=\"{A(Col(hm.Element))}\" type=\"{A(element.AssemblyQualifiedName)}\"/>");
                else
                    sb.Append($"<one-to-many class=\"{A(element.AssemblyQualifiedName)}\"/>");
                sb.Append($"</{kind}>");
            }
        }

        private static string Generator(PrimaryKeyType t) => t switch
        {
            PrimaryKeyType.Identity => "identity",
            PrimaryKeyType.Sequence => "sequence",
            PrimaryKeyType.HiLo => "hilo",
            PrimaryKeyType.SeqHiLo => "seqhilo",
            PrimaryKeyType.UuidHex => "uuid.hex",
            PrimaryKeyType.UuidString => "uuid.string",
            PrimaryKeyType.Guid => "guid",
            PrimaryKeyType.GuidComb => "guid.comb",
            PrimaryKeyType.Assigned => "assigned",
            PrimaryKeyType.Foreign => "foreign",
            PrimaryKeyType.Increment => "increment",
            _ => "native",
        };

        private static string Cascade(CascadeEnum c) => c switch
        {
            CascadeEnum.All => "all",
            CascadeEnum.SaveUpdate => "save-update",
            CascadeEnum.Delete => "delete",
            _ => "none",
        };

        private static string Cascade(ManyRelationCascadeEnum c) => c switch
        {
            ManyRelationCascadeEnum.All => "all",
            ManyRelationCascadeEnum.SaveUpdate => "save-update",
            ManyRelationCascadeEnum.Delete => "delete",
            ManyRelationCascadeEnum.AllDeleteOrphan => "all-delete-orphan",
            _ => "none",
        };

        // Names are quoted so that SQL keywords (Session, Order...) work as table and column names.
        private static string Table(string name) => name.StartsWith("`") ? name : "`" + name + "`";
        private static string Col(string name) => name == null ? null : name.StartsWith("`") ? name : "`" + name + "`";
        private static string B(bool b) => b ? "true" : "false";
        private static string A(string s) => SecurityElement.Escape(s);
    }
}
