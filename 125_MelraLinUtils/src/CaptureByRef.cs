namespace MelraLin.Utils
{
    /// <summary>
    /// Utility wrapper to register by value type by reference.
    /// </summary>
    /// <typeparam name="T">Original type</typeparam>
    public class CaptureByRef<T>
    {
        /// <summary>
        /// Lets a lambda and its caller share one mutable slot, since a value of T alone would be
        /// copied.
        /// </summary>
        public CaptureByRef(T value = default)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
