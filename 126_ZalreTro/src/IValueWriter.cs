/// <summary>
/// Writes values to an output.
/// </summary>
internal interface IValueWriter {
    /// <summary>
    /// Write a text value.
    /// </summary>
    /// <param name="value">Text to write.</param>
    void Write(string value);

    /// <summary>
    /// Write an object value.
    /// </summary>
    /// <param name="value">Object to write.</param>
    void Write(object value);
}
