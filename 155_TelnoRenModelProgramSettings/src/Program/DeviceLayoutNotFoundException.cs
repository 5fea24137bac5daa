/*
 * Exception for a device layout ID that matches no stored layout; GetActiveLayout throws it when
 * ActiveLayoutId finds nothing.
 */
using System;
using System.Runtime.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program
{
   public class DeviceLayoutNotFoundException : Exception
   {
      public DeviceLayoutNotFoundException() { }
      public DeviceLayoutNotFoundException(string message) : base(message) { }
      public DeviceLayoutNotFoundException(string message, Exception inner) : base(message, inner) { }
      /// <summary>
      /// Lets binary serialization rebuild the exception from SerializationInfo.
      /// </summary>
      protected DeviceLayoutNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }
}
