/*
 * Reads typed values from a possibly null list of feature flag DTOs, finding a flag by comparing
 * its name with the flag string derived from an enum value. The caller's default is used when the
 * list is null, no flag matches, or the conversion gives no value. SetBooleanFeature pushes the
 * resolved boolean into a BehaviorSubject.
 */
using MotionCatalyst.Settings;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Api.v3.Dto;
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core.FeatureFlags;

namespace TelnoRen.Model.FeatureFlags;

public static class FeatureFlagsExtensions
{
   public static bool GetBooleanFeature<TEnum>(this IReadOnlyCollection<FeatureFlagDto>? features, TEnum enumValue, bool defaultValue = true)
   {
      return GetFeature(features, enumValue)
         .ValueAsBoolean()
         .GetValueOrDefault(defaultValue);
   }

   public static int GetIntegerFeature<TEnum>(this IReadOnlyCollection<FeatureFlagDto>? features, TEnum enumValue, int defaultValue = 0)
   {
      return GetFeature(features, enumValue)
         .ValueAsInteger()
         .GetValueOrDefault(defaultValue);
   }

   private static FeatureFlagDto? GetFeature<TEnum>(this IReadOnlyCollection<FeatureFlagDto>? features, TEnum enumValue)
   {
      if (features is null) return null;
      // If several flags share a name, the first one in the list wins.
      return features.FirstOrDefault(w => w.Name == enumValue.AsFlag().Flag);
   }

   public static void SetBooleanFeature<TEnum>(this BehaviorSubject<bool> property, IReadOnlyCollection<FeatureFlagDto>? features, TEnum enumValue, bool defaultValue = true)
   {
      // Skips disposed subjects, because OnNext on a disposed BehaviorSubject throws
      // ObjectDisposedException.
      if (property.IsDisposed) return;
      property.OnNext(features.GetBooleanFeature(enumValue, defaultValue));
   }
}
