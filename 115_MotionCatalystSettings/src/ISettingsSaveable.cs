/*
 * Save persists the object, and Saved hands over a T; the out modifier makes the type parameter
 * covariant.
 */
namespace MotionCatalyst.Settings;

public interface ISettingsSaveable<out T>
{
    event Action<T> Saved;
    void Save();
}
