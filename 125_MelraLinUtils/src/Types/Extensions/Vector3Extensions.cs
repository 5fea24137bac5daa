namespace MelraLin.Utils.Types.Extensions {
    /// <summary>
    /// By-reference forms of the Vector3 operations, for callers written in that style.
    /// </summary>
    public static class Vector3Extensions {
        public static Vector3 Transform(ref Vector3 vector, ref Quaternion rotation) => vector.Transform(rotation);

        public static Vector3 Normalize(ref Vector3 vector) => vector.Normalize();
    }
}
