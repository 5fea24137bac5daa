/*
 * Names three outcomes on error: throw an exception, retry, or quit.
 */
namespace Xceed.Wpf.Data
{
  public enum ErrorResultAction
  {
    ThrowException,
    Retry,
    Quit
  }
}
