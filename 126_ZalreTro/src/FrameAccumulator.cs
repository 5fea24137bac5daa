using ZalreTro;
using System;

/// <summary>
/// This is an internal data frame, it can not be serialized. It is used
/// internally to accumulate data from consecutive IDataFrame objects, so at
/// the end of the operation it can be transformed into an IDataFrame.
/// </summary>
internal sealed class FrameAccumulator
{
    /// <summary>
    /// Frame height
    /// </summary>
    private int height;

    /// <summary>
    /// Frame width
    /// </summary>
    private int width;

    /// <summary>
    /// Frame units
    /// </summary>
    private BrisaVoDataUnits units;

    /// <summary>
    /// Data
    /// </summary>
    private int[] sums;

    /// <summary>
    /// Data scale factor
    /// </summary>
    private double scale;

    /// <summary>
    /// Number of frames accumulated
    /// </summary>
    private int count;

    /// <summary>
    /// Timestamp of the accumulated frame.
    /// </summary>
    private long timeStamp;

    /// <summary>
    /// Frame gain
    /// </summary>
    private int gain;

    /// <summary>
    /// Frame delay
    /// </summary>
    private int delay;

    /// <summary>
    /// Height comes before width here, unlike PixelFrame's width-then-height order. Units stay RAW
    /// and scale stays 1, since nothing else assigns them.
    /// </summary>
    public FrameAccumulator(int height, int width, long timeStamp) {
        scale = 1;
        count = 0;
        this.height = height;
        this.width = width;
        sums = new int[this.height * this.width];
        units = BrisaVoDataUnits.RAW;
        this.timeStamp = timeStamp;
    }

    public int Add(IDataFrame frame)
    {
        // Only frames of the same size, RAW units and scale 1 are summed. A mismatch returns -1
        // and leaves every field unchanged.
        if (frame.Height != height || frame.Width != width || frame.Units != units || frame.Scale != 
            scale)
        {
            return -1;
        }
        // Gain and delay come from the most recently accepted frame.
        gain = frame.Gain;
        delay = frame.Delay;
        int length = height * width;
        ushort[] data = frame.getData();
        // The first frame overwrites the sums instead of adding to them.
        if (count == 0) 
        {
            for (int i = 0; i < length; i++) 
            {
                sums[i] = data[i];
            }
        }
        else 
        {
            for (int j = 0; j < length; j++)
            {
                // Sums are int. Full-scale samples stay in range for up to 32768 frames (65535 ×
                // 32768 = 2,147,450,880).
                sums[j] += data[j];
            }
        }
        count++;
        return 0;
    }

    public int GetFrameCount()
    {
        return count;
    }

    public IDataFrame Average()
    {
        int roundUp = 0;
        // Returns null when no frame has been accumulated.
        if (count <= 0) {
            return null;
        }
        int length = sums.Length;
        ushort[] data = new ushort[length];
        int i, j, k;
        switch(count) { 
        case 1:
            for (i = 0; i < length; i++) {
                data[i] = (ushort) sums[i];
            }
            break;
        // Odd sums alternate between rounding down and rounding up, so halving does not bias the
        // frame. For example, sums 3, 5 and 7 give 1, 3 and 3.
        case 2:
            for (j = 0; j < length; j++) {
                if ((sums[j] & 1) == 0) {
                    data[j] = (ushort) (sums[j] >> 1);
                }
                else if (roundUp == 1)  {
                    data[j] = (ushort) ((sums[j] >> 1) + 1);
                    roundUp = 0;
                }
                else {
                    data[j] = (ushort) (sums[j] >> 1);
                    roundUp = 1;
                }
            }
            break;
        default:
            // Three or more frames use truncating integer division.
            for (k = 0; k < length; k++) {
                data[k] = (ushort) (sums[k] / count);
            }
            break;
        }
        // The timestamp is the tick count given to the constructor.
        PixelFrame result = new PixelFrame(width, height, data, new System.DateTime(timeStamp), gain, delay);
        result.SetScale(scale);
        return result;
    }
}
