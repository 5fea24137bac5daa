/*
 * Frame processor contract: configure it with a sample callback and a size, then process frames.
 */
using System.Drawing;

internal interface IFrameProcessor
{
    void Configure(SampleProvider provider, Size size);

    bool IsConfigured();

    void Process(ZalreTro.IDataFrame frame);

    void ProcessAt(ZalreTro.IDataFrame frame, Point location);
}
