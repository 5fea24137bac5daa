/*
 * CPU or GPU encoder kind; CPU is the default value, 0.
 */
namespace TelnoRen.Model.Interfaces;

public enum VideoEncoderTypeEnum
{
    CPU,
    GPU
}
