// Stand-in for Akavache: the cache set-up (serializer, application name, SQLite store) and the local-machine cache it opens.
using System;
using System.IO;

namespace Akavache
{
    /// <summary>Turns cached objects into bytes and back.</summary>
    public interface ISerializer
    {
        byte[] Serialize<T>(T item);
        T Deserialize<T>(byte[] bytes);
    }

    /// <summary>Collects the cache settings given to <see cref="CacheDatabase.Initialize{TSerializer}"/>.</summary>
    public interface IAkavacheBuilder
    {
        string ApplicationName { get; }
        ISerializer Serializer { get; }
        /// <summary>Makes the store for a named cache (e.g. "LocalMachine") of this application.</summary>
        Func<string, IBlobCache> CacheFactory { get; set; }
        IAkavacheBuilder WithApplicationName(string applicationName);
    }

    public static class CacheDatabase
    {
        private static IBlobCache _localMachine;

        public static string ApplicationName { get; private set; }
        public static ISerializer Serializer { get; private set; }

        /// <summary>The cache for this machine; available after <see cref="Initialize{TSerializer}"/>.</summary>
        public static IBlobCache LocalMachine =>
            _localMachine ?? throw new InvalidOperationException("CacheDatabase.Initialize must be called before LocalMachine is used.");

        public static void Initialize<TSerializer>(Action<IAkavacheBuilder> configure, string applicationName = null)
            where TSerializer : ISerializer, new()
        {
            var builder = new Builder(new TSerializer(), applicationName ?? "Akavache");
            configure?.Invoke(builder);
            ApplicationName = builder.ApplicationName;
            Serializer = builder.Serializer;
            _localMachine = builder.CacheFactory?.Invoke("LocalMachine") ?? new InMemoryBlobCache(builder.Serializer);
        }

        /// <summary>The folder of a named cache: %LocalAppData%/&lt;application&gt;/BlobCache.</summary>
        public static string CacheDirectory(string applicationName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName, "BlobCache");

        private sealed class Builder : IAkavacheBuilder
        {
            public Builder(ISerializer serializer, string applicationName)
            {
                Serializer = serializer;
                ApplicationName = applicationName;
            }

            public string ApplicationName { get; private set; }
            public ISerializer Serializer { get; }
            public Func<string, IBlobCache> CacheFactory { get; set; }

            public IAkavacheBuilder WithApplicationName(string applicationName)
            {
                ApplicationName = applicationName;
                return this;
            }
        }
    }
}
