// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): the property grid's editor definitions, each naming
// the properties it edits (by property name, by Type or by TargetPropertyType), and the collection that looks one up.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>A property type an editor definition targets.</summary>
    public class TargetPropertyType
    {
        public Type Type { get; set; }
    }

    /// <summary>An editor of the property grid; TargetProperties holds property names, Types or TargetPropertyTypes.</summary>
    public abstract class EditorDefinitionBase
    {
        public IList<object> TargetProperties { get; set; } = new List<object>();
    }

    public class EditorDefinitionCollection : ObservableCollection<EditorDefinitionBase>
    {
        /// <summary>
        /// The first definition that targets the property: propertyId is a property name or a property Type; null when
        /// none does.
        /// </summary>
        public virtual EditorDefinitionBase this[object propertyId]
        {
            get
            {
                return Items.FirstOrDefault(item => item.TargetProperties.Any(target => Matches(target, propertyId)));
            }
        }

        private static bool Matches(object target, object propertyId)
        {
            if (target is TargetPropertyType targetPropertyType)
            {
                return Equals(targetPropertyType.Type, propertyId);
            }
            return Equals(target, propertyId);
        }
    }
}
