/*
 * Declares a single Update method, for objects that are driven by repeated calls.
 */
namespace MelraLin.Collect.Core {
    public interface IPollable {
        void Update();
    }
}
