/*
 * Holds the tuning values for a chroma denoise filter plus a Profile naming the preset they came
 * from, and keeps that label consistent with the values. Each of the six tuning setters stores its
 * value and then demotes Profile to Custom once the values stop matching the labelled preset;
 * ApplyProfile raises _isApplyingProfile so that its own writes skip that check. After
 * deserialization, ValidateProfile runs the same test and likewise only ever demotes to Custom.
 * Enabled and PreserveLumaDetail take no part in matching.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Both [OnDeserialized] and IDeserializationCallback lead to ValidateProfile, so either callback
/// style triggers the check; running it twice does no harm because a Custom label is skipped.
/// </summary>
public class VideoDenoiseChromaGuidedFilterSettings : IDeserializationCallback
{
    /// <summary>
    /// Backing fields for the validated properties; the constructor writes them directly, so no
    /// setter check runs before Profile has been assigned.
    /// </summary>
    private int _radius;
    private float _sigmaSpatial;
    private float _sigmaRange;
    /// <summary>
    /// True only while ApplyProfile is writing preset values; the finally block clears it so an
    /// exception cannot leave setter validation switched off.
    /// </summary>
    private bool _isApplyingProfile;
    private float _lumaAlpha;
    private float _chromaAlpha;
    private float _edgeStop;

    public VideoDenoiseChromaGuidedFilterSettings()
    {
        _radius = 2;
        _sigmaSpatial = 2f;
        _sigmaRange = 0.1f;
        _lumaAlpha = 0.25f;
        _chromaAlpha = 0.9f;
        _edgeStop = 0.22f;
        Profile = ChromaDenoiseProfileEnum.Standard;
        PreserveLumaDetail = false;
    }

    /// <summary>
    /// Filter enable/disable (UI-specific, maps to GpuGraphLifecycleController ChromaDenoiseEnabled property).
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// When true, copy luma from the original frame over the chroma-denoised frame.
    /// </summary>
    public bool PreserveLumaDetail { get; set; }
    
    /// <summary>
    /// Like the other five tuning setters, it stores first and validates second, so the check sees
    /// the new value. Example: with Profile Standard, setting Radius to 3 fails Radius == 2 and
    /// Profile becomes Custom; setting it back to 2 does not restore Standard.
    /// </summary>
    public int Radius
    {
        get => _radius;
        set 
        { 
            _radius = value; 
            ValidateProfileAfterPropertyChange();
        }
    }
    
    public float SigmaSpatial
    {
        get => _sigmaSpatial;
        set 
        { 
            _sigmaSpatial = value; 
            ValidateProfileAfterPropertyChange();
        }
    }
    
    public float SigmaRange
    {
        get => _sigmaRange;
        set 
        { 
            _sigmaRange = value; 
            ValidateProfileAfterPropertyChange();
        }
    }

    public float LumaAlpha
    {
        get => _lumaAlpha;
        set 
        { 
            _lumaAlpha = value; 
            ValidateProfileAfterPropertyChange();
        }
    }

    public float ChromaAlpha
    {
        get => _chromaAlpha;
        set 
        { 
            _chromaAlpha = value; 
            ValidateProfileAfterPropertyChange();
        }
    }

    public float EdgeStop
    {
        get => _edgeStop;
        set 
        { 
            _edgeStop = value; 
            ValidateProfileAfterPropertyChange();
        }
    }

    /// <summary>
    /// Predefined profile preset that populates all technical parameters.
    /// </summary>
    [DefaultValue(ChromaDenoiseProfileEnum.Standard)]
    public ChromaDenoiseProfileEnum Profile { get; set; }

    /// <summary>
    /// Applies the selected profile by setting all technical parameters to their predefined values.
    /// Only applies if Profile is not Custom.
    /// </summary>
    public void ApplyProfile()
    {
        // Set before the first write: without it, switching to Light would fail the match right
        // after Radius = 1, while the other values are still Standard's, turning Profile into
        // Custom partway through applying it.
        _isApplyingProfile = true;
        try
        {
            switch (Profile)
            {
                case ChromaDenoiseProfileEnum.Light:
                    Radius = 1;
                    SigmaSpatial = 1.4f;
                    SigmaRange = 0.06f;
                    LumaAlpha = 0.15f;
                    ChromaAlpha = 0.8f;
                    EdgeStop = 0.18f;
                    break;
                case ChromaDenoiseProfileEnum.Standard:
                    Radius = 2;
                    SigmaSpatial = 2f;
                    SigmaRange = 0.1f;
                    LumaAlpha = 0.25f;
                    ChromaAlpha = 0.9f;
                    EdgeStop = 0.22f;
                    break;
                case ChromaDenoiseProfileEnum.Strong:
                    Radius = 3;
                    SigmaSpatial = 2.8f;
                    SigmaRange = 0.14f;
                    LumaAlpha = 0.4f;
                    ChromaAlpha = 1f;
                    EdgeStop = 0.3f;
                    break;
                case ChromaDenoiseProfileEnum.Heavy:
                    Radius = 3;
                    SigmaSpatial = 3.5f;
                    SigmaRange = 0.18f;
                    LumaAlpha = 0.5f;
                    ChromaAlpha = 1f;
                    EdgeStop = 0.35f;
                    break;
                case ChromaDenoiseProfileEnum.Custom:
                    // Don't change values for Custom
                    break;
            }
        }
        finally
        {
            _isApplyingProfile = false;
        }
    }

#nullable disable
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        ValidateProfile();
    }

    public void OnDeserialization(object sender)
    {
        ValidateProfile();
    }

    /// <summary>
    /// A Custom label is left alone, and any other label that no longer matches the loaded values
    /// becomes Custom; the values themselves are kept.
    /// </summary>
    private void ValidateProfile()
    {
        // Validate profile on deserialization - if not custom, verify it matches
        if (Profile != ChromaDenoiseProfileEnum.Custom)
        {
            if (!MatchesCurrentProfile())
            {
                Profile = ChromaDenoiseProfileEnum.Custom;
            }
        }
    }
#nullable restore

    /// <summary>
    /// Skipped while ApplyProfile runs or when Profile is already Custom; otherwise it demotes
    /// Profile to Custom on the first mismatch.
    /// </summary>
    private void ValidateProfileAfterPropertyChange()
    {
        // Validate profile after property change - if not custom, verify it still matches
        if (!_isApplyingProfile && Profile != ChromaDenoiseProfileEnum.Custom)
        {
            if (!MatchesCurrentProfile())
            {
                Profile = ChromaDenoiseProfileEnum.Custom;
            }
        }
    }
    
    /// <summary>
    /// Radius must be equal and each float within 0.01 of the labelled preset. Example: SigmaRange
    /// 0.065 still counts as Light because |0.065 - 0.06| = 0.005. Strong and Heavy share Radius 3
    /// and ChromaAlpha 1 and are told apart by the other four values.
    /// </summary>
    private bool MatchesCurrentProfile()
    {
        return Profile switch
        {
            ChromaDenoiseProfileEnum.Light => 
                Radius == 1 &&
                Math.Abs(SigmaSpatial - 1.4f) < 0.01f &&
                Math.Abs(SigmaRange - 0.06f) < 0.01f &&
                Math.Abs(LumaAlpha - 0.15f) < 0.01f &&
                Math.Abs(ChromaAlpha - 0.8f) < 0.01f &&
                Math.Abs(EdgeStop - 0.18f) < 0.01f,
            
            ChromaDenoiseProfileEnum.Standard => 
                Radius == 2 &&
                Math.Abs(SigmaSpatial - 2f) < 0.01f &&
                Math.Abs(SigmaRange - 0.1f) < 0.01f &&
                Math.Abs(LumaAlpha - 0.25f) < 0.01f &&
                Math.Abs(ChromaAlpha - 0.9f) < 0.01f &&
                Math.Abs(EdgeStop - 0.22f) < 0.01f,
            
            ChromaDenoiseProfileEnum.Strong => 
                Radius == 3 &&
                Math.Abs(SigmaSpatial - 2.8f) < 0.01f &&
                Math.Abs(SigmaRange - 0.14f) < 0.01f &&
                Math.Abs(LumaAlpha - 0.4f) < 0.01f &&
                Math.Abs(ChromaAlpha - 1f) < 0.01f &&
                Math.Abs(EdgeStop - 0.3f) < 0.01f,
            
            ChromaDenoiseProfileEnum.Heavy => 
                Radius == 3 &&
                Math.Abs(SigmaSpatial - 3.5f) < 0.01f &&
                Math.Abs(SigmaRange - 0.18f) < 0.01f &&
                Math.Abs(LumaAlpha - 0.5f) < 0.01f &&
                Math.Abs(ChromaAlpha - 1f) < 0.01f &&
                Math.Abs(EdgeStop - 0.35f) < 0.01f,
            
            ChromaDenoiseProfileEnum.Custom => 
                true, // Custom profile matches anything
            
            _ => false
        };
    }

    /// <summary>
    /// Resets the profile to Standard and applies it.
    /// </summary>
    public void ResetToDefaults()
    {
        // Profile is set before ApplyProfile, which reads it; PreserveLumaDetail is cleared too,
        // while Enabled keeps its state.
        Profile = ChromaDenoiseProfileEnum.Standard;
        PreserveLumaDetail = false;
        ApplyProfile();
    }
}
