using System;

/// <summary>
/// Simple GUID attribute declaration
/// </summary>
internal class ClassIdAttribute : Attribute {
    private Guid guid;

    /// <summary>
    /// Create a new attribute with the given GUID
    /// </summary>
    /// <param name="guid">
    /// Guid
    /// </param>
    public ClassIdAttribute(Guid guid) {
        this.guid = guid;
    }

    /// <summary>
    /// Create a new attribute with the given GUID
    /// </summary>
    /// <param name="guid">
    /// Guid in text format
    /// </param>
    public ClassIdAttribute(string guid) {
        // The text must parse as a GUID, otherwise the Guid constructor throws FormatException
        // when the attribute is instantiated through reflection.
        this.guid = new Guid(guid);
    }

    /// <summary>
    /// Get the GUID.
    /// </summary>
    /// <returns>
    /// The GUID
    /// </returns>
    public Guid GetGuid() {
        return guid;
    }
}
