/*
 * An exception raised when a required DirectShow filter cannot be created; its message is the text
 * passed in.
 */
using TelnoRen.Common;

namespace TelnoRen.Video.DirectShow
{
  public class MissingDShowFilterException : BaseCustomException
  {
    public MissingDShowFilterException(string filterName)
      : base(filterName)
    {
    }

    /// <summary>
    /// The prefix is empty for this exception, so none is added ahead of its message.
    /// </summary>
    public override string Prefix
    {
      get { return ""; }
    }
  }
}
