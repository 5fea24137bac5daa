/*
 * Names two file placement options: relative local and system temp folder.
 */
namespace MelraLin.Utils.NetFx.IO
{
    public enum FilePlacementEnum
    {
        RelativeLocal,
        SystemTempFolder
    }
}
