/*
 * Models one node of a joint tree: name, offset, position, confidence, parent link and mutable
 * children; equality and hashing use the Id alone.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using MelraLin.Utils.Types;

public sealed class Joint(string name = "joint",
                          Vector3 offset = new(),
                          Guid id = new())
{
    public List<Joint> Children { get; } = [];

    /// <summary>
    /// Only sets Parent; it does not add the new joint to parent.Children, which callers such as
    /// Clone must do themselves.
    /// </summary>
    public Joint(Joint parent,
                 string name = "joint",
                 Vector3 offset = new(),
                 Guid id = new()) : this(name, offset, id)
    {
        Parent = parent;
    }

    /// <summary>
    /// An empty Guid, the default, is swapped for a fresh one, so two joints built without an id
    /// never compare equal.
    /// </summary>
    public Guid Id { get; } = id != Guid.Empty ? id : Guid.NewGuid();
    public Vector3 Offset { get; set; } = offset;
    public string Name { get; } = name;

    public bool IsEndSite => Children.Count == 0;
    public Joint Parent { get; }

    public Vector3 Position { get; set; }
    public float ConfidenceValue { get; set; }

    #region Methods

    private bool Equals(Joint other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object obj)
    {
        return ReferenceEquals(this, obj) || obj is Joint other && Equals(other);
    }

    public override int GetHashCode() => Id.GetHashCode();

    public static bool operator ==(Joint left, Joint right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(Joint left, Joint right)
    {
        return Equals(left, right) == false;
    }

    #endregion
}
