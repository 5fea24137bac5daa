// Stand-in for the BrisaVo SDK (pressure-mat device SDK): one pressure frame read from a mat.
// No mat is found here, so the SDK hands out no frames.
using System;
using System.Drawing;
using BrisaVo.SDK.Models;

namespace BrisaVo.SDK
{
    public interface IDataFrame
    {
        Size Size { get; }

        double Scale { get; }

        BrisaVoDataUnits Units { get; }

        DateTime TimeStamp { get; }

        double Get(int x, int y);
    }
}
