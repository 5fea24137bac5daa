using System;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Helpers
{
  /// <summary>
  /// Sport-aware names for force plates and graph titles. Golf names the feet lead and trail;
  /// every other sport (and no sport) uses front and back. Texts are looked up through
  /// <see cref="StringResolver"/>; without a resolver, or when it returns nothing or the key
  /// itself, the English text is used.
  /// </summary>
  public static class GraphEntryTitleHelper
  {
    /// <summary>
    /// Localized string lookup by key, set once at start-up by the application.
    /// </summary>
    public static Func<string, string> StringResolver { get; set; }

    /// <summary>
    /// Name of the front (lead) plate or foot for the sport.
    /// </summary>
    public static string GetForcePlateFrontName(SportEnum sport)
    {
      return IsGolf(sport)
        ? Resolve("ForcePlate.Name.Lead", "Lead")
        : Resolve("ForcePlate.Name.Front", "Front");
    }

    /// <summary>
    /// Name of the back (trail) plate or foot for the sport.
    /// </summary>
    public static string GetForcePlateBackName(SportEnum sport)
    {
      return IsGolf(sport)
        ? Resolve("ForcePlate.Name.Trail", "Trail")
        : Resolve("ForcePlate.Name.Back", "Back");
    }

    /// <summary>
    /// Name of plate <paramref name="index"/> of a sensor plate with <paramref name="count"/> force
    /// plates, in the plates' layout order: one plate keeps the generic name, two plates are front
    /// then back, three plates are back, front left, front right. Any other case is numbered.
    /// Without a sport the front/back names are used.
    /// </summary>
    public static string GetForcePlateName(SportEnum? sport, int index, int count)
    {
      var s = sport ?? SportEnum.SYSTEM_DEFAULT;
      if (count == 1 && index == 0)
        return Resolve("ForcePlate.Name.Single", "Force Plate");
      if (count == 2 && index == 0)
        return GetForcePlateFrontName(s);
      if (count == 2 && index == 1)
        return GetForcePlateBackName(s);
      if (count == 3 && index == 0)
        return GetForcePlateBackName(s);
      if (count == 3 && index == 1)
        return GetForcePlateFrontName(s) + " " + Resolve("ForcePlate.Name.Left", "Left");
      if (count == 3 && index == 2)
        return GetForcePlateFrontName(s) + " " + Resolve("ForcePlate.Name.Right", "Right");
      return string.Format(Resolve("ForcePlate.Name.Numbered", "Force Plate {0}"), index + 1);
    }

    /// <summary>
    /// Name of a plate in the layout: the view's layout name, else the name stored in its layout
    /// setting; null when neither is set.
    /// </summary>
    public static string GetForceplateLayoutName(this IForcePlateView forcePlateView)
    {
      if (forcePlateView == null)
        return null;
      if (!string.IsNullOrEmpty(forcePlateView.LayoutName))
        return forcePlateView.LayoutName;
      return forcePlateView.DeviceLayoutSetting?.Name;
    }

    /// <summary>
    /// Title of the horizontal axis between the feet, e.g. "(Lead/Trail)" for golf.
    /// </summary>
    public static string GetAxisXTitle(this SportEnum sport)
    {
      return "(" + GetForcePlateFrontName(sport) + "/" + GetForcePlateBackName(sport) + ")";
    }

    /// <summary>
    /// Title of the horizontal axis across the feet, e.g. "(Toe/Heel)" for golf, "(Left/Right)" otherwise.
    /// </summary>
    public static string GetAxisYTitle(this SportEnum sport)
    {
      return IsGolf(sport)
        ? "(" + Resolve("ForcePlate.Axis.Toe", "Toe") + "/" + Resolve("ForcePlate.Axis.Heel", "Heel") + ")"
        : "(" + Resolve("ForcePlate.Name.Left", "Left") + "/" + Resolve("ForcePlate.Name.Right", "Right") + ")";
    }

    private static bool IsGolf(SportEnum sport)
    {
      return sport is SportEnum.Golf or SportEnum.GolfChipping or SportEnum.GolfPutting or SportEnum.Golfing;
    }

    private static string Resolve(string key, string fallback)
    {
      var resolver = StringResolver;
      if (resolver == null)
        return fallback;
      var text = resolver(key);
      return string.IsNullOrEmpty(text) || text == key ? fallback : text;
    }
  }
}
