/*
 * A named, serializable snapshot of a layout: view mode, databox entries, camera angle mode and
 * preferred camera order, plus a creation time. Identity rests on ID alone. Each new instance gets
 * a fresh GUID string, and Equals and GetHashCode compare only that, so two layouts with the same
 * ID are equal whatever their contents.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MotionCatalyst.Settings.Gui;

[Serializable]
public class SavedLayout : IEquatable<SavedLayout>
{
    /// <summary>
    /// A serializer that sets ID after construction replaces this generated value with the stored
    /// one.
    /// </summary>
    public string ID { get; set; } = Guid.NewGuid().ToString();
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    public ViewAnglesEnum AngleMode { get; set; } = ViewAnglesEnum.Single;
    public SavedLayout() { }

    public SavedLayout(string name, ViewMode viewMode, List<DataBoxLayoutEntry> dataBoxEntries,
            ViewAnglesEnum angleMode = ViewAnglesEnum.Single,
            CameraAngleEnum[] cameraOrder = null) : this()
    {
        Name = name;
        ViewMode = viewMode;
        DataBoxEntries = dataBoxEntries;
        AngleMode = angleMode;
        PreferredCameraOrder = cameraOrder;
    }

    public string Name { get; set; }
    public ViewMode ViewMode { get; set; }
    public List<DataBoxLayoutEntry> DataBoxEntries { get; set; }

    [XmlArray("PreferredCameraOrder")]
    [XmlArrayItem("CameraAngleEnum")]
    public CameraAngleEnum[] PreferredCameraOrder { get; set; }

    public bool Equals(SavedLayout other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;
        return ID == other.ID;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((SavedLayout)obj);
    }

    public override int GetHashCode()
    {
        // A null ID hashes to 0, and two layouts that both have null IDs are equal.
        return ID == null ? 0 : ID.GetHashCode();
    }
}
