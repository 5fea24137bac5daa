/*
 * Builds a child Autofac scope in which each IDataBoxVM type from the BaseDataBoxVM assembly is
 * registered under a key computed from its constructors, then resolves a data box for an analysis
 * entry through that key. CreateDataBox must be given the scope from CreateDataboxesLifetimeScope,
 * because only that scope holds the keyed registrations and the two observables the view models
 * take. The key is the first generic constructor parameter type whose first type argument is an
 * IAnalysisEntry, for example Ref<T>. CreateDataBox rebuilds the same Ref<T> type from the entry's
 * runtime interfaces.
 */
#nullable enable

using System;
using System.Linq;
using System.Reflection;
using Autofac;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Video;
using Autofac.Features.Scanning;
using Autofac.Core;
// ReSharper disable TemplateIsNotCompilable

namespace TelnoRen.ViewModel.Analysis
{
    public static class DataBoxVMFactory
    {
        public static ILifetimeScope CreateDataboxesLifetimeScope(ViewModelLifeTimeScope lifetimeScope, IObservable<DataBoxLayout> layoutObservable, IObservable<CameraAngleEnum> videoViewCameraAngle) =>
            lifetimeScope.Ctx().BeginLifetimeScope(c =>
            {
                // The observables are externally owned, so disposing the child scope leaves them
                // to their creator.
                c.RegisterInstance(layoutObservable).ExternallyOwned();
                c.RegisterInstance(videoViewCameraAngle).ExternallyOwned();
                // The key lambda scans every public constructor and parameter and returns the
                // first match, so a view model with several such parameters is keyed only by the
                // first one found.
                c.RegisterAssemblyTypes(typeof(BaseDataBoxVM).Assembly).Where(t => t.IsAssignableTo<IDataBoxVM>()).AsSelf().AsImplementedInterfaces().Keyed<IDataBoxVM>((Type v) =>
                {
                    foreach (ConstructorInfo constructorInfo in v.GetConstructors())
                    {                        
                        foreach (ParameterInfo parameterInfo in constructorInfo.GetParameters())
                        {
                            Type type = parameterInfo.ParameterType;
                            if (type.IsGenericType)
                            {
                                Type type2 = type.GenericTypeArguments[0];
                                if (type2.IsAssignableTo(typeof(IAnalysisEntry)))
                                {
                                    return type;
                                }
                            }
                        }
                    }

                    return v; // everthing for standard viewModels without generic ctor
                }).ExternallyOwned().InstancePerDependency();
            });

        public static IDataBoxVM CreateDataBox(ILifetimeScope ctxWithParameters, Ref<AnalysisEntryAndPreferences> analysisEntryAndPreferences)
        {
            // The shared reference ends with the using block; the caller's original reference is
            // what is passed on to the data box.
            using (Ref<AnalysisEntryAndPreferences> refAnalysisEntryAndPreferences = analysisEntryAndPreferences.Share())
            {
                Ref<IAnalysisEntry> value = refAnalysisEntryAndPreferences.Value.AnalysisEntry;
                
                Type mostDerivedAnalysisEntryInterface = FindMostDerivedAnalysisEntryInterface(value.Value);

                Type genericRefType = typeof(Ref<>).MakeGenericType(mostDerivedAnalysisEntryInterface);

                // ShareCast is invoked by reflection because T is known only at runtime; the
                // result is a Ref<T> that matches genericRefType.
                object secondArg = typeof(Ref<IAnalysisEntry>).GetMethod("ShareCast").MakeGenericMethod(mostDerivedAnalysisEntryInterface).Invoke(value, Array.Empty<object>());
                // If no view model was keyed by this Ref<T> type, the resolve fails.
                Service keyedService = new KeyedService(genericRefType, typeof(IDataBoxVM));
                Parameter typedParameter = new TypedParameter(genericRefType, secondArg);
                Parameter typedParameter2 = new TypedParameter(typeof(Ref<AnalysisEntryAndPreferences>), analysisEntryAndPreferences);
                return (IDataBoxVM) ctxWithParameters.ResolveService(keyedService, typedParameter, typedParameter2);
            }
        }

        /// <summary>
        /// Takes the most derived implemented interface whose name holds "IAnalysisEntry", skipping
        /// the base, Playback and SensorPlate names; falls back to IAnalysisEntry when nothing
        /// matches.
        /// </summary>
        private static Type FindMostDerivedAnalysisEntryInterface(IAnalysisEntry analysisEntry)
        {
            // take the most derived interface among the candidates via "reflection + inheritance"
            Type[] candidates = analysisEntry.GetType().GetInterfaces().Where(v => v != typeof(IAnalysisEntry) && v != typeof(IDisposable) && !v.Name.Contains("Base") &&
                v.Name.Contains("IAnalysisEntry") && !v.Name.Contains("IAnalysisEntryPlayback") && !v.Name.Contains("IAnalysisEntrySensorPlate")).ToArray();
            // Keeps a candidate that no other candidate extends. With IAnalysisEntryX and
            // IAnalysisEntryXY : IAnalysisEntryX, X is dropped and XY returned. With unrelated
            // candidates, the first in GetInterfaces order wins.
            Type? foundType = candidates.FirstOrDefault(c => !candidates.Any(o => o != c && c.IsAssignableFrom(o)));

            return foundType ?? typeof(IAnalysisEntry);
        }
    }
}
