// Stand-in for System.Data.Services.Client (WCF Data Services client, .NET Framework): the attribute
// that names the key properties of an entity type.
using System;
using System.Collections.ObjectModel;

namespace System.Data.Services.Common
{
  [AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = true )]
  public sealed class DataServiceKeyAttribute : Attribute
  {
    public DataServiceKeyAttribute( string keyName )
      : this( new[] { keyName } )
    {
    }

    public DataServiceKeyAttribute( params string[] keyNames )
    {
      if( keyNames == null || keyNames.Length == 0 )
        throw new ArgumentException( "At least one key name is required.", "keyNames" );

      this.KeyNames = new ReadOnlyCollection<string>( keyNames );
    }

    public ReadOnlyCollection<string> KeyNames { get; private set; }
  }
}
