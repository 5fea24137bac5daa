/*
 * Discovers the encoder profiles once, at construction, and keeps them for the lifetime of the
 * manager. It uses reflection to find every concrete IVideoEncoderProfile type in the Profiles
 * sub-namespace of the assembly that holds VideoEncoderProfile. Each type is instantiated, hidden
 * ones are dropped, and the validation service decides IsEnabled for the rest. The validation pass
 * is closed after the loop, and then the list is sorted by Priority. Both getters read this single
 * list, which is never refilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MotionCatalyst.Logging;

using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Settings.VideoEncoding;

public sealed class EncoderProfileManager : IEncoderProfileManager
{
    private readonly IEncoderValidationService _validationService;
    /// <summary>
    /// Filled only by RegisterDefaultProfiles. Once registration ends, it is sorted by ascending
    /// Priority.
    /// </summary>
    private readonly List<IVideoEncoderProfile> _registeredProfiles = new();

    public EncoderProfileManager(IEncoderValidationService validationService)
    {
        _validationService = validationService ?? throw new System.ArgumentNullException(nameof(validationService));
        RegisterDefaultProfiles();
    }

    private void RegisterDefaultProfiles()
    {
        // The namespace match is exact, so profile types in namespaces nested below Profiles are
        // not picked up.
        var targetNamespace = typeof(VideoEncoderProfile).Namespace + ".Profiles";
        var encoderProfileTypes = System.Reflection.Assembly.GetAssembly(typeof(VideoEncoderProfile))
            ?.GetTypes()
            .Where(t => typeof(IVideoEncoderProfile).IsAssignableFrom(t) &&
                        t != null && 
                        !t.IsInterface && 
                        !t.IsAbstract && t.Namespace == targetNamespace)
            .ToList();


        // This is null only when the assembly lookup yields null. An empty list passes through and
        // registers nothing.
        if (encoderProfileTypes == null)
        {
            Log.Model.Warn("No encoder profiles found");
            return;
        }
        Log.Model.Info("Registering encoder profiles");
        try
        {
            foreach (var type in encoderProfileTypes)
            {
                try
                {
                    // Needs a public parameterless constructor. A type without one throws, and the
                    // inner catch logs it and skips it.
                    var instance = (IVideoEncoderProfile)Activator.CreateInstance(type);
                    Log.Model.Info($"Created profile: {type.Name}, IsHidden={instance.IsHidden}");
                    
                    // Skip hidden profiles
                    if (instance.IsHidden)
                    {
                        Log.Model.Info($"Skipping hidden encoder profile: {type.Name}");
                        continue;
                    }
                    
                    // Overwrites the IsEnabled value that the profile's own constructor set.
                    instance.IsEnabled = _validationService.IsProfileAvailable(instance);
                    
                    _registeredProfiles.Add(instance);
                    Log.Model.Info($"Registered profile: {type.Name}, IsEnabled={instance.IsEnabled}");
                }
                catch(Exception ex)
                {
                    Log.Model.Error($"Failed to create instance of {type.Name}: {ex.Message}");
                }
            }
        }
        finally
        {
            // Runs even when the loop exits through an exception, so the validation service always
            // sees the pass end.
            _validationService.CompleteValidationPass();
        }
        
        Log.Model.Info($"Total profiles registered: {_registeredProfiles.Count}");
        
        // List.Sort is not stable, so profiles with equal Priority may come out in any order. A
        // Priority 1 profile, such as Intel QuickSync, sorts before a Priority 2 one.
        _registeredProfiles.Sort((a, b) => a.Priority.CompareTo(b.Priority));
    }

    public IReadOnlyList<IVideoEncoderProfile> GetEnabledProfiles()
    {
        // Builds a new list on each call, filtered by the current IsEnabled values.
        return _registeredProfiles.Where(p => p.IsEnabled).ToList();
    }

    public IReadOnlyList<IVideoEncoderProfile> GetAllProfiles()
    {
        // Hands out the backing list itself rather than a copy.
        return _registeredProfiles;
    }
}
