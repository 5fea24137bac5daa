/*
 * Analog video standards as single bits, plus masks that OR each family together. NTSCMask 7
 * covers the three NTSC values, PALMask adds PAL_B to PAL_60 and PAL_N_COMBO, and SECAMMask the
 * eight SECAM values.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum AnalogVideoStandard
    {
        None = 0,
        NTSC_M = 1,
        NTSC_M_J = 2,
        NTSC_433 = 4,
        PAL_B = 16,
        PAL_D = 32,
        PAL_G = 64,
        PAL_H = 128,
        PAL_I = 256,
        PAL_M = 512,
        PAL_N = 1024,
        PAL_60 = 2048,
        SECAM_B = 4096,
        SECAM_D = 8192,
        SECAM_G = 16384,
        SECAM_H = 32768,
        SECAM_K = 65536,
        SECAM_K1 = 131072,
        SECAM_L = 262144,
        SECAM_L1 = 524288,
        PAL_N_COMBO = 1048576,

        NTSCMask = 7,
        PALMask = 1052656,
        SECAMMask = 1044480,
    }
}
