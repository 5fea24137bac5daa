using System;

namespace TelnoRen.ViewModel.Interfaces.Platform;

/// <summary>
/// Represents virtual key codes that can be checked via the keyboard service.
/// These map to common key codes across platforms.
/// </summary>
public enum VirtualKey
{
    /// <summary>
    /// LeftShift and RightShift are checked separately. They are not combined into one Shift value.
    /// </summary>
    LeftShift,
    RightShift
}

/// <summary>
/// Represents modifier key flags.
/// </summary>
[Flags]
public enum KeyModifiers
{
    /// <summary>
    /// The declaration order is not the bit order. The values are Alt=1, Control=2, Shift=4 and
    /// Windows=8.
    /// </summary>
    None = 0,
    /// <summary>
    /// Test with HasFlag or a bitwise AND. For example, Control|Shift = 2|4 = 6, which is not equal
    /// to Shift.
    /// </summary>
    Shift = 1 << 2,
    Control = 1 << 1,
    Alt = 1 << 0,
    Windows = 1 << 3
}

/// <summary>
/// Platform-independent keyboard service for querying key states.
/// The View layer implements platform-specific key checking.
/// </summary>
public interface IKeyboardService
{
    /// <summary>
    /// Checks if a specific key is currently pressed.
    /// </summary>
    /// <param name="key">The key to check</param>
    /// <returns>True if the key is currently pressed, false otherwise</returns>
    bool IsKeyDown(VirtualKey key);
    
    /// <summary>
    /// Gets the currently pressed modifier keys.
    /// </summary>
    KeyModifiers ActiveModifiers { get; }
}
