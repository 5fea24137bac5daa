/*
 * Exception type that carries only a message.
 */
using System;

namespace TelnoRen.Model.Online;

public sealed class ObvaNexModelException : Exception
{
  public ObvaNexModelException(string message)
      : base(message)
  {
  }
}
