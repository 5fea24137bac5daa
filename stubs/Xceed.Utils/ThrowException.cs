// Stand-in for Xceed.Utils (Xceed's shared utility library): the licence exception helper the themes call.
using System;
using System.ComponentModel;

namespace Xceed.Utils.Exceptions
{
  public static class ThrowException
  {
    public static void ThrowLicenseException( Type type, object instance, string message )
    {
      throw new LicenseException( type, instance, message );
    }
  }
}
