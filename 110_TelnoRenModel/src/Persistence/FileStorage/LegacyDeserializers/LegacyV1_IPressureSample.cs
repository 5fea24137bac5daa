using System;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;

/// <summary>
/// The MelraLin.Collect.Interfaces.IPressureSample interface is equivalent to the
/// prior v1.x namespace MelraLin.Collect.Core.RawData.
/// This interface definition is required to load serialized sample files from v1.x.
/// </summary>
public interface LegacyV1_IPressureSample : ICloneable
{
    /// <summary>
    /// Distance between neighbouring cells in metres, separate for each axis.
    /// </summary>
    double CellSpacingMetersX { get; set; }
    
    double CellSpacingMetersY { get; set; }

    TimeSpan TimeStamp { get; set; }

    /// <summary>
    /// Grid of cell readings; Rows and Columns are read-only and describe this array's two
    /// dimensions.
    /// </summary>
    int[,] Data { get; set; }

    int Rows { get; }

    int Columns { get; }
}
