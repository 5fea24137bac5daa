/*
 * Converts values of type T to and from Halcon's HTuple, in both directions.
 */
using HalconDotNet;

using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Settings
{
  public interface IHalconTypeConverter<T>
  {
    public T FromHalconType(HTuple tuple);
    public HTuple ToHalconType(T val);
  }
}
