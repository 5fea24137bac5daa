/*
 * Computes the load, swing-initiation and contact bookmarks for a baseball swing from two or more
 * force plates. The constructor checks its inputs. RunAnalysis then synchronizes the plates and
 * takes swing initiation and contact either from the injected force analysis results or from the
 * launch monitor impact time or a fixed trigger time. It next finds load before contact and clamps
 * the three times so none falls before the previous one. The bookmarks are returned only if they
 * are in order, and the known detection exceptions become None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Entities.LaunchMonitor;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToDuration;
using UnitsNet.NumberExtensions.NumberToMass;

namespace TelnoRen.Model.Analysis
{
    public class BookmarksAnalysisBaseball : IBookmarksAnalysis
    {
        /// <summary>
        /// Fallback trigger time of 3 s, used as contact when no impact time is known and as the
        /// base for swing initiation when detection fails.
        /// </summary>
        private static readonly TimeSpan DefaultTriggerTime = 3.Seconds().ToTimeSpan();
        /// <summary>
        /// Fixed 15 ms gap placed between swing initiation and contact.
        /// </summary>
        private static readonly TimeSpan DiffSwingInitAndContact = 0.015.Seconds().ToTimeSpan();
        private const int MinNumOfForcePlates = 2;
        
        private readonly IReadOnlyCollection<IForcePlateView> _forcePlateViews;
        /// <summary>
        /// May be null; it is only read through the null-conditional fallback in RunAnalysis.
        /// </summary>
        private readonly LaunchMonitorData _launchMonitorData;
        private readonly DeviceLayoutSetting _deviceLayoutSetting;
        /// <summary>
        /// Not null-checked; used for the 20 kg threshold and passed to load detection.
        /// </summary>
        private readonly Mass _personWeight;
        private readonly ITorbetroForceAnalysis _torbetroForceAnalysis;
        private readonly BaseballSensorPlateVersion _sensorPlateVersion;

        public BookmarksAnalysisBaseball(IReadOnlyCollection<IForcePlateView> forcePlateViews,
            LaunchMonitorData launchMonitorData,
            DeviceLayoutSetting deviceLayoutSetting,
            Mass personWeight,
            ITorbetroForceAnalysis torbetroForceAnalysis,
            ISensorPlateVersion sensorPlateVersion
        )
        {
            _personWeight = personWeight;
            _torbetroForceAnalysis = torbetroForceAnalysis ?? throw new ArgumentNullException(nameof(torbetroForceAnalysis));

            // A null sensorPlateVersion also fails this pattern match, so it raises
            // ArgumentException rather than ArgumentNullException.
            if (!(sensorPlateVersion is BaseballSensorPlateVersion version))
            {
                throw new ArgumentException("Baseball bookmark analysis only supported for baseball sensor plates")
                    .AddVar(() => sensorPlateVersion);
            }

            _sensorPlateVersion = version;
            _forcePlateViews = forcePlateViews ?? throw new ArgumentNullException(nameof(forcePlateViews));
            _launchMonitorData = launchMonitorData;
            _deviceLayoutSetting = deviceLayoutSetting ?? throw new ArgumentNullException(nameof(deviceLayoutSetting));

            // Runs after the null check so Count is safe to read; one plate or none is rejected.
            if (_forcePlateViews.Count < MinNumOfForcePlates)
            {
                throw new ArgumentException("A minimum of " + MinNumOfForcePlates +
                                            " Force Plates is required, only " + _forcePlateViews.Count + " is supplied here");
            }
        }

        public Optional<IReadOnlyCollection<AnalysedBookmark>> RunAnalysis()
        {
            // Light subjects are rejected before any synchronization work is done.
            if (_personWeight < 20.Kilograms())
            {
                Log.Model.Info("Unable to run analysis, person mass below 20kg");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }

            try
            {
                SynchronizedForcePlatesView synchronizedForcePlatesView = SynchronizedForcePlatesView.SynchronizeForceViews(
                    _forcePlateViews,
                    _sensorPlateVersion,
                    _deviceLayoutSetting);
                Optional<List<TorbetroForceAnalysisResult>> forceResults = _torbetroForceAnalysis.Results;
                TimeSpan swingInit;
                TimeSpan contact;
                if (forceResults.HasValue)
                {
                    try
                    {
                        // Only this detection is wrapped; if it throws InconsistencyException,
                        // swing initiation becomes 3 s − 15 ms = 2.985 s and contact becomes 3 s.
                        swingInit = BaseballProtocolAnalysis.IdentifySwingInitiation(
                             _torbetroForceAnalysis.Results.Value);
                        //add approximity to match transition state of force plates and data from launch monitor
                        contact = swingInit + DiffSwingInitAndContact;
                    }
                    catch (InconsistencyException)
                    {
                        swingInit = DefaultTriggerTime - DiffSwingInitAndContact;
                        contact = DefaultTriggerTime;
                    }
                }
                else
                {
                    Log.Model.Warn("Torbetro analysis data not available, falling back to other calculations for contact bookmark analysis");
                    // With an impact time of 3.2 s, contact is 3.2 s and swing initiation 0.2 s;
                    // with no launch monitor data or no impact time, contact is 3 s and swing
                    // initiation 0.
                    contact = _launchMonitorData?.ImpactTime ?? DefaultTriggerTime;
                    swingInit = contact - DefaultTriggerTime;
                }

                List<SynchronizedDualForceSample> forcedSamples =
                    SynchronizedDualForceSample.FromSynchronizedSamples(
                        synchronizedForcePlatesView.Samples,
                        _sensorPlateVersion
                    ).ToList();
                // The returned index is applied to synchronizedForcePlatesView.Samples, so it
                // depends on forcedSamples keeping one entry per synchronized sample in the same
                // order.
                var loadForcedSampleIndex = BaseballProtocolAnalysis.IdentifyLoad(forcedSamples, contact, _personWeight);
                var load = synchronizedForcePlatesView.Samples[loadForcedSampleIndex].Time;

                // Example: load 2.0 s, swing initiation 1.8 s and contact 1.9 s become 2.0, 2.0
                // and 2.0 s.
                swingInit = swingInit < load ? load : swingInit;
                contact = contact < swingInit ? swingInit : contact;
                List<AnalysedBookmark> analysisResults = new List<AnalysedBookmark>
                {
                    new AnalysedBookmark(BookmarkPresets.Baseball.Preset3Point.Load, load),
                    new AnalysedBookmark(BookmarkPresets.Baseball.Preset3Point.SwingInitiation, swingInit),
                    new AnalysedBookmark(BookmarkPresets.Baseball.Preset3Point.Contact, contact)
                };
                // The list is accepted only when its times follow the Load, SwingInitiation,
                // Contact order in which it was built.
                if (analysisResults.TimeOrderMatchesIndices())
                {
                    return analysisResults;
                }
                else
                {
                    // Analysis returned values that are not in order of the bookmarks, therefore this is most likely wrong 
                    Log.Model.Warn(
                            $"{nameof(BookmarksAnalysisBaseball)}.{nameof(RunAnalysis)}:wrong bookmark order {analysisResults[0]}, {analysisResults[1]}, {analysisResults[2]}"
                        );
                    return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
                }
            }
            catch (InconsistencyException e)
            {
                // Reached by inconsistencies from synchronization or load detection; the one from
                // swing-initiation detection is handled by the inner catch instead.
                Log.Analysis.Warn(e, "Unable to run bookmarks analysis for baseball, there are data inconsistencies");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }
            catch (InsufficientForceDetectedException e)
            {
                Log.Analysis.Warn(e, "Unable to run bookmarks analysis for baseball, insufficient force detected");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }
            catch (NotFoundException e)
            {
                // All three handlers log and return None, so callers never see these exceptions.
                Log.Analysis.Warn(e, "Unable to run bookmarks analysis for baseball, foot liftoff was not detected on any force plate");
                return Optional<IReadOnlyCollection<AnalysedBookmark>>.None;
            }
        }
    }
}
