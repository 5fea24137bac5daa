using System.Linq;

namespace MotionCatalyst.Settings.Program;

[Serializable]
public class DeviceLayoutSettings : SettingsFile<DeviceLayoutSettings>
{
    /// <summary>
    /// Read and written only under _layoutsLock.
    /// </summary>
    private Guid _activeLayoutId;
    private readonly object _layoutsLock = new();

    public DeviceLayoutSettings()
    {
        Layouts = new List<DeviceLayoutSetting>();
        ActiveLayoutId = Guid.Empty;
    }

    /// <summary>
    /// Direct access to this list does not take _layoutsLock. The methods below are the locked way
    /// to read and change it.
    /// </summary>
    public List<DeviceLayoutSetting> Layouts { get; set; }

    public Guid ActiveLayoutId
    {
        get { lock (_layoutsLock) { return _activeLayoutId; } }
        set { lock (_layoutsLock) { _activeLayoutId = value; } }
    }

    /// <summary>
    /// A shallow copy, so callers can enumerate it without holding the lock. The layout objects
    /// themselves are still shared.
    /// </summary>
    public List<DeviceLayoutSetting> GetLayoutsSnapshot()
    {
        lock (_layoutsLock)
        {
            return Layouts.ToList();
        }
    }

    public DeviceLayoutSetting? FindLayoutById(Guid layoutId)
    {
        lock (_layoutsLock)
        {
            return Layouts.FirstOrDefault(l => l.DeviceLayoutId == layoutId);
        }
    }

    /// <summary>
    /// The predicate runs inside the lock, so it must not wait on another thread that uses this
    /// object.
    /// </summary>
    public DeviceLayoutSetting? FindLayout(Func<DeviceLayoutSetting, bool> predicate)
    {
        lock (_layoutsLock)
        {
            return Layouts.FirstOrDefault(predicate);
        }
    }

    /// <summary>
    /// Appends without a duplicate check. AddIfNotContains, GetOrAddLayout and AddOrReplaceLayout
    /// keep ids unique.
    /// </summary>
    public void AddLayout(DeviceLayoutSetting setting)
    {
        lock (_layoutsLock)
        {
            Layouts.Add(setting);
        }
    }

    public bool AddIfNotContains(DeviceLayoutSetting setting)
    {
        lock (_layoutsLock)
        {
            // Contains uses DeviceLayoutSetting.Equals, so this compares by DeviceLayoutId, not by
            // reference.
            if (Layouts.Contains(setting))
                return false;
            Layouts.Add(setting);
            return true;
        }
    }

    /// <summary>
    /// Returns the layout with the given id if present; otherwise adds <paramref name="createIfAbsent"/> result and returns it.
    /// If an existing layout matched, the returned <c>bool</c> is <c>false</c>; when a new layout was created, the <c>bool</c> is <c>true</c>.
    /// </summary>
    public (DeviceLayoutSetting Layout, bool WasAdded) GetOrAddLayout(Guid layoutId, Func<DeviceLayoutSetting> createIfAbsent)
    {
        lock (_layoutsLock)
        {
            var existing = Layouts.FirstOrDefault(l => l.DeviceLayoutId == layoutId);
            if (existing != null)
                return (existing, false);
            // The factory runs inside the lock and only when the id is missing. Its result is
            // added even if its own DeviceLayoutId differs from layoutId.
            var created = createIfAbsent();
            Layouts.Add(created);
            return (created, true);
        }
    }

    /// <summary>
    /// Replaces an existing layout with the same <see cref="DeviceLayoutSetting.DeviceLayoutId"/>, or appends if none match.
    /// </summary>
    public void AddOrReplaceLayout(DeviceLayoutSetting setting)
    {
        lock (_layoutsLock)
        {
            // Only the first match is replaced, and it keeps its position in the list.
            var index = Layouts.FindIndex(l => l.DeviceLayoutId == setting.DeviceLayoutId);
            if (index >= 0)
                Layouts[index] = setting;
            else
                Layouts.Add(setting);
        }
    }

}

public static class DeviceLayoutSettingsExtensionMethods
{
   /// <summary>
   /// Returns the device layout matching the given <see cref="DeviceLayoutSettings.ActiveLayoutId"/>.
   /// </summary>
   /// <exception cref="DeviceLayoutNotFoundException">Thrown when no layout with the active Id exists.</exception>
   public static DeviceLayoutSetting GetActiveLayout(this DeviceLayoutSettings deviceLayoutSettings)
   {
      // Read once, so the id in the error message is the one actually looked up even if
      // ActiveLayoutId changes meanwhile.
      var activeId = deviceLayoutSettings.ActiveLayoutId;
      var layout = deviceLayoutSettings.FindLayoutById(activeId);
      if (layout == null)
         throw new DeviceLayoutNotFoundException($"The device layout with ID '{activeId}' could not be found");
      return layout;
   }

   /// <summary>
   /// Returns the device layout matching <see cref="DeviceLayoutSettings.ActiveLayoutId"/>, or <c>null</c> if none exists.
   /// </summary>
   public static DeviceLayoutSetting? TryGetActiveLayout(this DeviceLayoutSettings deviceLayoutSettings)
   {
      return deviceLayoutSettings.FindLayoutById(deviceLayoutSettings.ActiveLayoutId);
   }

   /// <summary>
   /// Returns <c>true</c> if a device layout with the given Id exists in this collection.
   /// </summary>
   public static bool Exists(this DeviceLayoutSettings deviceLayoutSettings, Guid layoutId)
   {
      return deviceLayoutSettings.FindLayoutById(layoutId) != null;
   }

   /// <summary>
   /// Delegates to <see cref="DeviceLayoutSettings.AddOrReplaceLayout"/> (thread-safe).
   /// </summary>
   public static void AddOrReplace(this DeviceLayoutSettings deviceLayoutSettings, DeviceLayoutSetting setting)
   {
      deviceLayoutSettings.AddOrReplaceLayout(setting);
   }

   /// <summary>
   /// Adds the layout only if no existing entry has the same <see cref="DeviceLayoutSetting.DeviceLayoutId"/>.
   /// </summary>
   public static void AddIfNotExists(this DeviceLayoutSettings deviceLayoutSettings, DeviceLayoutSetting setting)
   {
      // The factory returns the passed instance, so an existing layout with the same id is kept
      // and setting is discarded.
      deviceLayoutSettings.GetOrAddLayout(setting.DeviceLayoutId, () => setting);
   }
}
