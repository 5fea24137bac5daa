namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Defines how the generated class is registered in the Splat container.
/// </summary>
internal enum SplatRegistrationType
{
    /// <summary>
    /// No Splat registration
    /// </summary>
    None,


    /// <summary>
    /// Register as singleton (instance created on first request)
    /// </summary>
    LazySingleton,

    /// <summary>
    /// Register as constant instance
    /// </summary>
    Constant,

    /// <summary>
    /// Register as transient (new instance on each request)
    /// </summary>
    PerRequest
}
