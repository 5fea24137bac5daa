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

        /// <summary>The element was moved and/or resized (the renderer re-reads its client rectangle).</summary>
        MoveResize = DisplayModeChanged + 1,

        /// <summary>Alias of DisplayModeChanged, the name the DirectShow renderers (168) use.</summary>
        DisplayModeChange = DisplayModeChanged,
    }

}
