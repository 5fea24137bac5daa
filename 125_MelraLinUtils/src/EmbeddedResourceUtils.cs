/*
 * Locates and reads resources embedded in an assembly's manifest. Resources are found in one of
 * two ways: by a substring match on the full manifest names, or by prefixing the assembly's simple
 * name to a relative name. GetResourceStream adds a fallback that matches on the end of the name.
 * The text readers wrap a resource stream in a StreamReader, read it to the end, and dispose the
 * stream along with the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using MelraLin.Logging;

namespace MelraLin.Utils
{
    public static class EmbeddedResourceUtils
    {
        /// <summary>
        /// Matching is a case-sensitive ordinal substring test anywhere in the full name, so a
        /// filter such as "Templates." picks up every resource under that folder. The result is
        /// sorted with the default string comparer and is empty when nothing matches.
        /// </summary>
        public static List<string> GetEmbeddedResourcesInFolder(string containsFilter, Assembly assembly)
        {
            var names = assembly
                .GetManifestResourceNames()
                .Where(resourceName => resourceName.Contains(containsFilter))
                .ToList();

            names.Sort();
            return names;
        }

        public static string ReadEmbeddedResourceAsText(string resourcename, Assembly assembly)
        {
            using (var stream = assembly.GetManifestResourceStream(resourcename))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Prepends the assembly's simple name, so "Data.cfg.json" in assembly "App" becomes
        /// "App.Data.cfg.json". Only debug builds check that the name exists, throwing with the
        /// full list of available names; release builds return the name unchecked.
        /// </summary>
        public static string GetFullResourceName(string resourcename, Assembly assembly)
        {
            if (resourcename == null) throw new ArgumentNullException("resourcename");

            var fullResourceName = assembly.GetName().Name + "." + resourcename;
            if (Build.IsDebug)
            {
                var names = assembly.GetManifestResourceNames();
                if (names.All(a => a != fullResourceName))
                {
                    throw new FileNotFoundException("Could not find the resource:\n " + fullResourceName + "\n" +
                                                    " These are the available resources:\n " + string.Join("\n", names));
                }
            }

            return fullResourceName;
        }

        /// <summary>
        /// Exactly one manifest name must contain the filter. Because the match is a substring, the
        /// filter "a.json" hits both "App.a.json" and "App.data.json", and the call throws as
        /// ambiguous.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(string containsFilter, Assembly assembly)
        {
            var names = assembly
                .GetManifestResourceNames()
                .Where(resourceName => resourceName.Contains(containsFilter))
                .ToList();

            if (names.Count == 0) throw new Exception("could not find resource matching " + containsFilter);
            if (names.Count > 1) throw new Exception("found more than one resource matching " + containsFilter);

            var resourceName = names.First();

            var resource = assembly.GetManifestResourceStream(resourceName);

            if (resource == null) throw new FileNotFoundException(resourceName);
            return resource;
        }

        public static string GetResourceFileString(Assembly ass, string fullResourceName)
        {
            // The reader takes the stream from GetResourceStream and disposes it when reading
            // finishes.
            using (var sr = new StreamReader(GetResourceStream(ass, fullResourceName)))
            {
                return sr.ReadToEnd();
            }
        }

        public static Stream GetResourceStream(Assembly ass, string fullResourceName)
        {
            // First tries the conventional name: the assembly name, then ".", then the given path.
            var fname = ass.GetName().Name + "." + fullResourceName;
            var stream = ass.GetManifestResourceStream(fname);

            if (stream == null)
            {
                // initial try didn't get it, now we search for the resource using the endswith file name
                foreach (var resourceString in ass.GetManifestResourceNames())
                {
                    // This is an ordinal suffix match. The first manifest name in enumeration
                    // order that ends with the given text wins, so resources sharing a suffix
                    // resolve to whichever is listed first.
                    if (resourceString.EndsWith(fullResourceName, StringComparison.Ordinal))
                    {
                        stream = ass.GetManifestResourceStream(resourceString);
                        break;
                    }
                }
            }

            if (stream == null)
            {
                // The message shows the prefixed name even when the suffix search also failed.
                throw new FileNotFoundException("Could not establish resource stream, make sure the path [" + fname + "] exists.");
            }

            return stream;
        }

        public static Stream GetResourceStream(Type assemblyType, string fullResourceName)
        {
            // Resolves the assembly that declares the type, so any type from the resource-holding
            // assembly can be passed.
            return EmbeddedResourceUtils.GetResourceStream(assemblyType.GetTypeInfo().Assembly, fullResourceName);
        }

    }
}
