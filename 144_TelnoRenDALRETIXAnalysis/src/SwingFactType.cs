/*
 * Names three kinds of swing fact, with Tempo as the zero default.
 */
namespace TelnoRen.DALRETIX.Analysis
{
    public enum SwingFactType
    {
        Tempo = 0,
        Rhythm,
        SpinKickDelay
    }
}
