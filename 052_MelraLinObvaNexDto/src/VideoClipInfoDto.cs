/*
 * Technical description of one video clip: ids, scan type and analog standard, the source codec,
 * container, size, rate, length and file, and the camera with its settings. The full constructor
 * copies each argument into the same-named property, and a shorter one chains to it with null for
 * camera position, exposure, gain and shutter speed and Unknown for orientation. Nullable
 * properties let a null stand for a value that was not given.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class VideoClipInfoDto
    {
        /// <summary>
        /// Leaves strings and nullable values null, numbers at 0 and enums at their 0 member, such
        /// as InterlacedType.Progressive and MediaContainer.None.
        /// </summary>
        public VideoClipInfoDto() {}

        /// <summary>
        /// The first three parameters are all int, id then localId then recordingId, so swapping
        /// two of them still compiles; positional callers must keep this order.
        /// </summary>
        public VideoClipInfoDto(int id, int localId, int recordingId, InterlacedType interlacedType, AnalogVideoStandard? analogVideoStandard, VideoCodec originalCodec, MediaContainer originalContainer,
            int originalWidth, int originalHeight, double? originalFrameRate, string cameraManufacturer, string cameraModel, string cameraBrand,
            CameraType cameraType, CameraHardwareInterface cameraHardwareInterface, CameraSoftwareInterface cameraSoftwareInterface,
            TimeSpan originalDuration, int originalFrameCount, long originalFileSizeBytes, string fileName,
            string cameraPositionName, bool? autoExposure, bool? autoGain, int? shutterSpeedMicroseconds, VideoOrientation orientation)
        {
            this.Id = id;
            this.RecordingId = recordingId;
            this.LocalId = localId;
            this.InterlacedType = interlacedType;
            this.AnalogVideoStandard = analogVideoStandard;
            this.OriginalCodec = originalCodec;
            this.OriginalContainer = originalContainer;
            this.OriginalWidth = originalWidth;
            this.OriginalHeight = originalHeight;
            this.OriginalFrameRate = originalFrameRate;
            this.CameraManufacturer = cameraManufacturer;
            this.CameraModel = cameraModel;
            this.CameraBrand = cameraBrand;
            this.CameraType = cameraType;
            this.CameraHardwareInterface = cameraHardwareInterface;
            this.CameraSoftwareInterface = cameraSoftwareInterface;
            this.OriginalDuration = originalDuration;
            this.OriginalFrameCount = originalFrameCount;
            this.OriginalFileSizeBytes = originalFileSizeBytes;
            this.FileName = fileName;
            this.CameraPositionName = cameraPositionName;
            this.AutoExposure = autoExposure;
            this.AutoGain = autoGain;
            this.ShutterSpeedMicroseconds = shutterSpeedMicroseconds;
            // The orientation argument is never null, so only the parameterless constructor or a
            // setter leaves Orientation null.
            this.Orientation = orientation;
        }

        /// <summary>
        /// A clip with no camera position or exposure details; the orientation is Unknown.
        /// </summary>
        public VideoClipInfoDto(int id, int localId, int recordingId, InterlacedType interlacedType, AnalogVideoStandard? analogVideoStandard, VideoCodec originalCodec, MediaContainer originalContainer,
            int originalWidth, int originalHeight, double? originalFrameRate, string cameraManufacturer, string cameraModel, string cameraBrand,
            CameraType cameraType, CameraHardwareInterface cameraHardwareInterface, CameraSoftwareInterface cameraSoftwareInterface,
            TimeSpan duration, int numberOfFrames, long size, string fileName)
            : this(id, localId, recordingId, interlacedType, analogVideoStandard, originalCodec, originalContainer, originalWidth, originalHeight, originalFrameRate,
                cameraManufacturer, cameraModel, cameraBrand, cameraType, cameraHardwareInterface, cameraSoftwareInterface, duration, numberOfFrames, size, fileName,
                null, null, null, null, VideoOrientation.Unknown)
        {
        }

        public AnalogVideoStandard? AnalogVideoStandard { get; set; }

        /// <summary>
        /// AutoExposure and AutoGain are tri-state: true, false, or null when not given.
        /// </summary>
        public bool? AutoExposure { get; set; }

        public bool? AutoGain { get; set; }

        public string CameraBrand { get; set; }

        public CameraHardwareInterface CameraHardwareInterface { get; set; }

        public string CameraManufacturer { get; set; }

        public string CameraModel { get; set; }

        public string CameraPositionName { get; set; }

        public CameraSoftwareInterface CameraSoftwareInterface { get; set; }

        public CameraType CameraType { get; set; }

        public string FileName { get; set; }

        public int Id { get; set; }

        public InterlacedType InterlacedType { get; set; }

        /// <summary>
        /// Second int identifier, passed as localId right after id; the constructors never relate
        /// it to Id.
        /// </summary>
        public int LocalId { get; set; }

        public VideoOrientation? Orientation { get; set; }

        public VideoCodec OriginalCodec { get; set; }

        public MediaContainer OriginalContainer { get; set; }

        /// <summary>
        /// The shorter constructor's duration argument lands here, numberOfFrames in
        /// OriginalFrameCount and size in OriginalFileSizeBytes.
        /// </summary>
        public TimeSpan OriginalDuration { get; set; }

        /// <summary>
        /// A long, so sizes beyond int's 2,147,483,647 bytes fit, unlike the int file sizes of the
        /// notification classes.
        /// </summary>
        public long OriginalFileSizeBytes { get; set; }

        public int OriginalFrameCount { get; set; }

        /// <summary>
        /// Nullable double; 300 frames at a rate of 60 would span 5 seconds, but nothing here
        /// derives one value from the others.
        /// </summary>
        public double? OriginalFrameRate { get; set; }

        public int OriginalHeight { get; set; }

        public int OriginalWidth { get; set; }

        public int RecordingId { get; set; }

        /// <summary>
        /// Exposure time in microseconds, null when not given; 1/1000 s would be 1000.
        /// </summary>
        public int? ShutterSpeedMicroseconds { get; set; }
    }

}
