/*
 * Builds the dependency-injection scope for data box view models and resolves one view model per
 * analysis entry. CreateDataboxesLifetimeScope must run first: it opens a child scope holding the
 * layout and camera-angle streams and registers each IDataBoxVM type, keyed by the entry reference
 * type its constructor takes. CreateDataBox works out that type from the entry's interfaces and
 * resolves the view model under that key.
 */
using Autofac;
using Autofac.Core;
using ReactiveUI;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Linq;
using System.Reflection;
using MotionCatalystDomainModelVideoNamespace = MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel.Analysis
{
    public static class DataBoxVMFactory
    {
        public static ILifetimeScope CreateDataboxesLifetimeScope(ViewModelLifeTimeScope lifetimeScope,
            IObservable<DataBoxLayout> layoutObservable,
            IObservable<MotionCatalystDomainModelVideoNamespace.CameraAngleEnum> videoViewCameraAngle)
        {
            return lifetimeScope.Ctx()
                .BeginLifetimeScope(container =>
                {
                    // ExternallyOwned keeps the child scope from disposing the caller's streams
                    // when the scope ends.
                    container
                        .RegisterInstance(layoutObservable)
                        .ExternallyOwned();
                    container
                        .RegisterInstance(videoViewCameraAngle)
                        .ExternallyOwned();
                    container.RegisterAssemblyTypes(typeof(BaseDataBoxVM).Assembly) // Will scan all types in this library
                        .Where(t => t.IsAssignableTo<IDataBoxVM>())
                        .AsSelf()
                        .AsImplementedInterfaces()
                        .Keyed<IDataBoxVM>(v =>
                        {
                            // The key is the first constructor parameter whose type is generic
                            // with a first type argument assignable to IAnalysisEntry, such as
                            // Ref<IAnalysisEntryFoo>; CreateDataBox must build exactly this type
                            // to find the box. Types without such a parameter are keyed by their
                            // own type.
                            foreach (var constructor in v.GetConstructors())
                            {
                                foreach (var parametersInfo in constructor.GetParameters())
                                {
                                    var realParameterType = parametersInfo.ParameterType;
                                    if (realParameterType.IsGenericType &&
                                        realParameterType.GenericTypeArguments[0]
                                            .IsAssignableTo<IAnalysisEntry>())
                                    {
                                        return realParameterType;
                                    }
                                }
                            }

                            return v;
                        })
                        .ExternallyOwned()
                        .InstancePerDependency();
                });
        }

        public static IDataBoxVM CreateDataBox(ILifetimeScope ctxWithParameters,
            Ref<AnalysisEntryAndPreferences> analysisEntryAndPreferences)
        {
            // The shared handle is disposed when the using block ends, after the view model has
            // been resolved.
            using (var moved = analysisEntryAndPreferences.Share())
            {
                var entry = moved.Value.AnalysisEntry;
                // Example: for an entry implementing IAnalysisEntry and IAnalysisEntryFoo,
                // analysisType is IAnalysisEntryFoo and refInterfaceType is
                // Ref<IAnalysisEntryFoo>, the key used below.
                var analysisType = FindMostDerivedAnalysisEntryInterface(entry.Value);
                var refInterfaceType = typeof(Ref<>).MakeGenericType(analysisType);
                // ShareCast is generic in the target interface, so it is bound to analysisType at
                // runtime through reflection.
                var sharedRefOfInterface = typeof(Ref<IAnalysisEntry>)
                    .GetMethod(nameof(Ref<IAnalysisEntry>.ShareCast))
                    .MakeGenericMethod(analysisType)
                    .Invoke(entry, Array.Empty<object>());
                return (IDataBoxVM)ctxWithParameters
                    .ResolveService(new KeyedService(refInterfaceType, typeof(IDataBoxVM)),
                        new Parameter[]
                        {
                            new TypedParameter(refInterfaceType, sharedRefOfInterface),
                            new TypedParameter(typeof(Ref<AnalysisEntryAndPreferences>), analysisEntryAndPreferences)
                        });
            }
        }

        /// <summary>
        /// Returns the first interface whose name contains IAnalysisEntry, skipping IAnalysisEntry
        /// itself, IDisposable, names containing Base and the playback and sensor-plate variants.
        /// If none qualifies, the result is null.
        /// </summary>
        private static Type FindMostDerivedAnalysisEntryInterface(IAnalysisEntry analysisEntry)
        {
            return analysisEntry.GetType().GetInterfaces()
                .FirstOrDefault(v =>
                    v != typeof(IAnalysisEntry) &&
                    v != typeof(IDisposable) && 
                    !v.Name.Contains("Base") &&
                    v.Name.Contains("IAnalysisEntry") &&
                    !v.Name.Contains("IAnalysisEntryPlayback") &&
                    !v.Name.Contains("IAnalysisEntrySensorPlate"));
        }
    }
}
