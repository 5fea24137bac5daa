/*
 * Exposes the Ref<T> ownership factories on a non-generic class, so the element and dependency
 * types are inferred from the arguments. It also forwards a switch for counter pooling to
 * RefPoolingConfiguration.
 */
namespace TelnoRen.Utilities.Ref
{
    public static class Ref
    {
        public static class RefConfiguration
        {
            /// <summary>
            /// Reads and writes the same static flag as RefPoolingConfiguration.IsEnabled.
            /// ReferenceCounter&lt;T&gt;.Create checks it on every call, so a change only affects
            /// counters created afterwards.
            /// </summary>
            public static bool EnablePooling 
            { 
                get => RefPoolingConfiguration.IsEnabled;
                set => RefPoolingConfiguration.IsEnabled = value;
            }
        }
        public static Ref<T> Own<T>(T value)
            where T : class, IDisposable =>
            Ref<T>.Own(value);

        public static Ref<T> OwnWithDep<T, TDep>(T value, Ref<TDep> dependency)
            where T : class, IDisposable
            where TDep : class, IDisposable =>
            Ref<T>.OwnWithDep(value, dependency);
            
        public static Ref<T> OwnWith<T>(T value, IDisposable dependency)
            where T : class, IDisposable =>
            Ref<T>.OwnWith(value, dependency);
            
        public static Ref<T> OwnWith<T>(T value, params IDisposable[] dependencies)
            where T : class, IDisposable =>
            Ref<T>.OwnWith(value, dependencies);
    }
}
