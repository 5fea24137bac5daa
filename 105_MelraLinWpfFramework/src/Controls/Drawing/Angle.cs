using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MelraLin.WpfFramework.Controls.Drawing;

/// <summary>
/// Composite annotation that combines an arc, two intersecting lines, and a numeric text label.
/// <see cref="UIElements"/> returns the full set of elements that compose the angle annotation.
/// </summary>
internal sealed class Angle
{
    /// <summary>Current state of the angle placement workflow.</summary>
    public enum Phase
    {
        /// <summary>Awaiting the first click to establish the vertex.</summary>
        DragClick,
        /// <summary>First line is drawn; awaiting completion of the second line.</summary>
        ClickOne,
        /// <summary>Both lines are drawn and the arc/label have been placed.</summary>
        Finish,
        /// <summary>No angle placement is in progress.</summary>
        None
    }

    /// <summary>
    /// Initializes a new <see cref="Angle"/> annotation for a specific arc sweep angle.
    /// </summary>
    /// <param name="a">The angle value in degrees represented by this annotation.</param>
    public Angle(int a)
    {
        AngleValue = a;
    }
    
    /// <summary>
    /// Gets or sets the angle value in degrees this annotation measures.
    /// </summary>
    public int AngleValue { get; set; }

    /// <summary>
    /// Gets or sets the constituent lines that define the angle being measured.
    /// </summary>
    public List<Line> Lines { get; set; }

    /// <summary>
    /// Gets or sets the arc <see cref="System.Windows.Shapes.Path"/> rendered at the vertex
    /// to visually indicate the measured angle.
    /// </summary>
    public System.Windows.Shapes.Path Arc { get; set; }

    /// <summary>Gets or sets the <see cref="System.Windows.Controls.RichTextBox"/> displaying the angle's degree value.</summary>
    public RichTextBox TextBox { get; set; }

    /// <summary>Gets or sets the screen position at which this annotation is anchored.</summary>
    public System.Windows.Point Point { get; set; }

    /// <summary>
    /// Returns all non-null annotation elements as a single array.
    /// </summary>
    /// <returns>
    /// An array combining <see cref="Lines"/>, <see cref="Arc"/>, and <see cref="TextBox"/>;
    /// null-valued members are excluded.
    /// </returns>
    public UIElement[] UIElements()
    {
        // Arc and TextBox come first, then each line in list order. Lines must be set before this
        // is called, because enumerating a null list throws.
        var e = new List<UIElement>{Arc,TextBox};
        foreach (var line in Lines)
        {
            e.Add(line);
        }

        // Nulls are removed only after the list is built, so an arc, label or individual line that
        // is still unset is left out rather than returned.
        e.RemoveAll(element => element == null);

        return e.ToArray();
    }
}
