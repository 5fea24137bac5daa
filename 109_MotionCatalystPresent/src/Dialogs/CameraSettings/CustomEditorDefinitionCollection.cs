/*
 * Looks up PropertyGrid editor definitions by Type, returning the first whose target is assignable
 * from that type and otherwise deferring to the base indexer.
 */
using System;
using System.Linq;
using System.Reflection;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed class CustomEditorDefinitionCollection : EditorDefinitionCollection
{
    #region Methods

    public override EditorDefinitionBase this[object propertyId]
    {
        get 
        {
            var type = propertyId as Type;

            // Keys that are not Type values, such as property names, get null without reaching the
            // base lookup.
            if (type == null)
                return null;
            
            var itemsList = Items.Where(item => MatchInterface(item, type)).ToList();

            if (itemsList.Count != 0)
                return itemsList.First();

            return base[propertyId];
        }
    }

    /// <summary>
    /// Tests only the first target; one targeting IList matches List&lt;int&gt;, and targets of any
    /// other kind never match.
    /// </summary>
    private static bool MatchInterface(EditorDefinitionBase item, Type type)
    {
        var target = item.TargetProperties[0];

        var tInfo = target as TypeInfo;

        if (tInfo != null)
            return tInfo.IsAssignableFrom(type);

        var targetPropertyType = target as TargetPropertyType;

        if (targetPropertyType != null)
            return targetPropertyType.Type.IsAssignableFrom(type);

        return false;
    }

    #endregion
}
