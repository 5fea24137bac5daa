namespace TelnoRen.Video.Interfaces
{
    // Move(x,y) - Resize(w,h) - Paint()
    public enum VideoRendererEvent
    {
        /// <summary>
        /// Move and Resize map to the x, y and w, h in the note above.
        /// </summary>
        Move,
        Resize,
        Paint,
        DisplayModeChanged,
    }

}
