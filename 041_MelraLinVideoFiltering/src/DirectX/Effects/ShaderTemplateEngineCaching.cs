/*
 * Applies a list of text substitutions to shader source and caches the resulting string per key,
 * in a static dictionary shared by every instance with the same TKey.
 */
using System;
using System.Collections.Concurrent;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class ShaderTemplateEngineCaching<TKey>(TKey key, params (string token, string replacement)[] replacements)
{
   // ReSharper disable once StaticMemberInGenericType
   private static readonly ConcurrentDictionary<TKey, string> ShaderResourceCache = [];
   private readonly TKey _key = key;
   private readonly (string token, string replacement)[] _replacements = replacements;

   public static string PerformReplacements(string input, (string token, string replacement)[] replacements)
   {
      // Replacements run in array order, so a later token can match text that an earlier
      // replacement inserted.
      foreach ((string token, string replacement) replacement in replacements)
      {
         input = input.Replace(replacement.token, replacement.replacement);
      }

      return input;
   }

   public string Template(string shaderResource)
   {
      // Only the key decides a cache hit. After the first call for a key, later calls return that
      // string even if shaderResource or the replacements differ.
      return ShaderResourceCache.GetOrAdd(_key, _ => PerformReplacements(shaderResource, _replacements));
   }
}
