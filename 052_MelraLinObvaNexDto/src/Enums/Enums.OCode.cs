using MelraLin.ObvaNex.Dto.Attributes;

namespace MelraLin.ObvaNex.Dto.Enums
{
    /// <summary>
    /// Newtonsoft.Json writes enums as their numbers by default, so these values, not the names,
    /// are what client and server share. Zero is Private, so a visibility that was never set reads
    /// as Private.
    /// </summary>
    public enum RecordingVisibility
    {
        Private = 0,
        NotListed = 1,
        Public = 2,
    }

    /// <summary>
    /// size of a thumbnailinit
    /// </summary>
    public enum ThumbSize
    {
        /// <summary>
        /// For user profile: large profile thumb size
        /// </summary>
        UserProfileLarge = 0,

        /// <summary>
        /// For user profile: medium profile thumb size
        /// </summary>
        UserProfileMedium = 1,

        /// <summary>
        /// For user profile: small profile thumb size
        /// </summary>
        UserProfileSmall = 2,

        /// <summary>
        /// For recording: large profile thumb size
        /// </summary>
        RecordingLarge = 3,

        /// <summary>
        /// For recording: medium profile thumb size
        /// </summary>
        RecordingMedium = 4,

        /// <summary>
        /// For recording: small profile thumb size
        /// </summary>
        RecordingSmall = 5,
    }

    /// <summary>
    /// Upload status of the recording
    /// </summary>
    public enum UploadStatus
    {
        /// <summary>
        /// Zero is Pending, so an upload whose status was never set counts as not finished.
        /// </summary>
        Pending = 0,
        Done = 1,
        // The name 110 Online/RecordingUploadJob uses. ToString may print an alias.
        Uploaded = Done,
    }

    /// <summary>
    /// User - Recording relation defines roles of a user on a recording
    /// </summary>
    public enum UserRecordingRelationRoleType
    {
        /// <summary>
        /// undefined role, the relation doesn't exist
        /// </summary>
        None = 0,

        /// <summary>
        /// Recording is own by a user
        /// </summary>
        OwnedBy = 1,

        /// <summary>
        /// Recording is uploaded by a user
        /// </summary>
        UploadedBy = 2,

        /// <summary>
        /// The numbers from 1 to 7 are sent as wire values, so new roles go after TaggedIn rather
        /// than between existing ones.
        /// </summary>
        RecordedBy = 3,

        /// <summary>
        /// The recording is shared by a user to another one
        /// </summary>
        SharedTo = 4,

        /// <summary>
        /// The recording is puchased by a user from another one
        /// </summary>
        PurchasedBy = 5,

        /// <summary>
        /// The recording is rented by a user from another one
        /// </summary>
        RentedBy = 6,

        /// <summary>
        /// A user is tagged in a recording
        /// </summary>
        TaggedIn = 7,
    }

    /// <summary>
    /// Zero is Active, so a status that was never set reads as Active, not Inactive.
    /// </summary>
    public enum UserSubscriptionStatus
    {
        Active = 0,

        Inactive = 1,

        Overdue = 2,
    }

    /// <summary>
    /// Only some members carry a Description, so code that reads descriptions must allow for
    /// members without one, such as AVCHD or Theora.
    /// </summary>
    public enum VideoCodec
    {
        /// <summary>
        /// No video
        /// </summary>
        [Description("None")]
        None = 0,

        /// <summary>
        /// Unknown video, codec type can not be identified
        /// </summary>
        [Description("Unknown")]
        Unknown = 1,

        /// <summary>
        /// Other
        /// </summary>
        [Description("Other")]	
        Other = 2, 

        /// <summary>
        /// x264, QuickTime H.264, DivX Pro Codec, Nero Digital
        /// </summary>
        [Description("x264, QuickTime H.264, DivX Pro Codec, Nero Digital")]
        Mpeg4Avc_H264 = 3,

        /// <summary>
        /// Xvid, DivX, FFmpeg MPEG-4, 3ivx
        /// </summary>
        [Description("Xvid, DivX, FFmpeg MPEG-4, 3ivx")]
        Mpeg4ASP_Part2 = 4,

        /// <summary>
        /// Windows Media Video
        /// </summary>
        [Description("Windows Media Video")]
        WMV = 5,

        /// <summary>
        /// Windows Media Video 9 Advanced Profile (WVC1)
        /// </summary>
        [Description("Windows Media Video 9 Advanced Profile (WVC1)")]
        MicrosoftVC1 = 6,

        /// <summary>
        /// AVCHD
        /// </summary>
        AVCHD = 7,
        /// <summary>
        /// MPEG-1
        /// </summary>
        Mpeg1 = 8,
        /// <summary>
        /// MPEG-2
        /// </summary>
        Mpeg2 = 9,
        /// <summary>
        /// Theora
        /// </summary>
        Theora = 10,
        /// <summary>
        /// H263+
        /// </summary>
        H263Plus = 11,
        /// <summary>
        /// On2 codec used in Adobe Flash Player 8+, Java FX etc..
        /// </summary>
        [Description("On2 codec used in Adobe Flash Player 8+, Java FX etc..")]
        VP6F = 12,
        /// <summary>
        /// On2 codec made open source by Google
        /// </summary>
        [Description("On2 codec made open source by Google")]
        VP8 = 13,
    }

    /// <summary>
    /// Zero is Unknown, so an orientation that was never set reads as Unknown rather than as
    /// Portrait.
    /// </summary>
    public enum VideoOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,       
        LandscapeRight = 3,            
        LandscapeLeft = 4,             
    }

    /// <summary>
    /// The numbers are exchanged between client and server, so a stored value must never be
    /// renumbered. Zero is Undefined, so a weight with no unit set reads as Undefined rather than
    /// as a real unit.
    /// </summary>
    public enum WeightUnit
    {
        Undefined = 0,
        /// <summary>
        /// Imperial units sit in the 100 block and metric units in the 200 block, so a value's
        /// hundreds digit gives its system, and a new unit belongs at the next free number inside
        /// its own block.
        /// </summary>
        Ounces = 100,    // US/BR ounce(oz) weight
        Pounds = 101,   // US/BR pound(lb) weight

        Milligrams = 200,   //  mass-based unit(mg)
        Decigrams = 201,    // Decigrams(dg)
        Grams = 202,         //  mass-based unit(g)
        Hectograms = 203,   // Hectograms(hg)
        Kilograms = 204,   // mass-based unit(kg)
        Tons = 205,   // mass-based unit  t
    }
}
