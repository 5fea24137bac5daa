namespace TelnoRen.Model.Interfaces.Messages
{
    /// <summary>
    /// Used globally, when the takeTime should be set as a bookmark on the specified bookmark Index and viewpoint.
    /// </summary>
    /// <param name="BookmarkIndex"></param>
    /// <param name="ViewPortIndex"></param>
    /// <param name="TakeTime">This should be the take time ABSOLUTE to t=0</param>
    public sealed record SetBookmarkMessage(int BookmarkIndex, int ViewPortIndex, TimeSpan TakeTime)
    {
        /// <summary>
        /// Redeclared as get-only, so a with-expression cannot change TakeTime, while BookmarkIndex
        /// and ViewPortIndex stay init-settable.
        /// </summary>
        public TimeSpan TakeTime { get; } = TakeTime;
    }
}
