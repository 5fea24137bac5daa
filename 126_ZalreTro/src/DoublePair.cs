/// <summary>
/// Holds two doubles that are set only through the constructor, which takes the second value before
/// the first; ToString formats them through a looked-up format string, second value first.
/// </summary>
internal sealed class DoublePair
{
	private double first;

	private double second;

	public DoublePair(double second, double first)
	{
		this.SetFirst(first);
		this.SetSecond(second);
	}

	public double First()
	{
		return this.first;
	}

	private void SetFirst(double value)
	{
		this.first = value;
	}

	public double Second()
	{
		return this.second;
	}

	private void SetSecond(double value)
	{
		this.second = value;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.LookupString(1965463484), this.Second(), this.First());
	}
}
