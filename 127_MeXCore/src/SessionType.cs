/*
 * Session kinds: Static, Dynamic or Average.
 */
namespace MeXCore
{
  public enum SessionType
  {
    Static,
    Dynamic,
    Average
  }
}
