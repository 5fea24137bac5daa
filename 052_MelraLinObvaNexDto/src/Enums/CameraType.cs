/*
 * Kinds of camera; values 9 and 10 record an unidentified camera together with the path it was
 * found through.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum CameraType
    {
        Unknown = 0,

        DigitalCamera = 1,
        VideoCamera = 2,
        DV = 3,
        Webcam = 4,
        CCTV = 5,
        MachineVision = 6,
        Phone = 7,
        Tablet = 8,

        UnknownViaDirectShow = 9,
        UnknownViaCaptureCard = 10,
    }
}
