// Stand-in for ReactiveUI.Builder (the start-up builder of ReactiveUI 21+; the served ReactiveUI 20.1.1 has none):
// it sets up ReactiveUI 20 the way the builder's calls ask, through RxApp and the Splat locator.
namespace ReactiveUI.Builder
{
    /// <summary>
    /// Entry point of the start-up builder.
    /// </summary>
    public static class RxAppBuilder
    {
        public static ReactiveUIBuilder CreateReactiveUIBuilder() => new ReactiveUIBuilder();
    }
}
