/// <summary>
/// Callback that maps a position and a double value to a ushort sample.
/// </summary>
internal delegate ushort SampleProvider(int x, int y, double value);
