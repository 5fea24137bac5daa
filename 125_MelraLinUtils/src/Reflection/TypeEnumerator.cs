 /*
  * Maps each type defined in an assembly that carries matching TAttribute attributes to an array
  * of those attributes. Types rejected by typeFilter, or left with no attribute after
  * attributeFilter, are left out of the dictionary.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Reflection;

 namespace MelraLin.Utils.Reflection
 {
     public static class TypeEnumerator
     {
         public static IDictionary<Type, TAttribute[]> GetTypesWithAttribute<TAttribute>( this Assembly assembly, Func<TypeInfo, bool> typeFilter = null, Func<TAttribute, bool> attributeFilter = null, bool inherit = true ) where TAttribute : Attribute
         {
             // A null filter is replaced by one that accepts everything.
             typeFilter      = typeFilter ?? ( type => true );
             attributeFilter = attributeFilter ?? ( att => true );

             return assembly.DefinedTypes
                 .Where( typeFilter )
                 .Select( x => new {type = x, attributes = x.GetCustomAttributes<TAttribute>( inherit ).Where( attributeFilter )} )
                 .Where( x => x.attributes.Any() )
                 .ToDictionary( x => x.type.AsType(), x => x.attributes.ToArray() );
         }
     }
 }
