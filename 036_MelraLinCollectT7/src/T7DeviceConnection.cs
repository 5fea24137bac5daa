/*
 * Wraps one open T7 connection. The constructor loads calibration, reads the unit string, value
 * range and grid size, and picks a value converter from the unit. Read then scans the device into
 * a reused flat float buffer and returns a new integer grid indexed [column, row]. Units other
 * than "%" and "psi" make the constructor throw NotSupportedException.
 */
using System;
using System.Text;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Ref;
using UnitsNet.Units;

namespace MelraLin.Collect.T7;

internal sealed partial class T7DeviceConnection : IDisposable
{
   private readonly float[] _readValues;
   private readonly Ref<FSA.Connection> _connection;

   public T7DeviceConnection(Ref<FSA.Connection> connection)
   {
      _connection = connection;
      // With an invalid connection the constructor returns early, leaving Columns, Rows, Maximum
      // and the buffer at their defaults.
      if (Connection.IsInvalid)
      {
         return;
      }

      FSA.fsat7LoadCalibration(_connection.Value);
      StringBuilder units = new StringBuilder(32);
      FSA.fsat7GetUnits(Connection, units);
      Units = units.ToString();
      Minimum = FSA.fsat7GetMinimum(Connection);
      Maximum = FSA.fsat7GetMaximum(Connection);
      Columns = FSA.fsat7GetColumnCount(Connection);
      Rows = FSA.fsat7GetRowCount(Connection);
      ValueConverter = ValidateUnits(Units, Maximum);
      // Holds one float per cell; Read pins this same buffer for every scan instead of allocating
      // a new one.
      _readValues = new float[Rows * Columns];
   }

   public void Dispose()
   {
      Dispose(true);
   }

   private FSA.Connection Connection => _connection.Value;

   private Func<float, int> ValueConverter { get; }

   public int Columns { get; }

   public float Maximum { get; }

   public float Minimum { get; }

   public int Rows { get; }

   public string Units { get; }

   public PressureUnit? PressureSampleUnit
   {
      get
      {
         // Only "psi" maps to a unit, so percentage readings report a null unit.
         switch (Units)
         {
            case "psi": return PressureUnit.PoundForcePerSquareInch;
            case "%": return null;
            default: return null;
         }
      }
   }

   /// <summary>
   /// Gets the serial number of a device.
   /// </summary>
   public string GetSerialNumber()
   {
      if (Connection.IsInvalid)
      {
         return string.Empty;
      }

      StringBuilder serialNumber = new StringBuilder(1024);
      var result = FSA.fsat7GetSerialNumber(Connection, serialNumber);
      // A nonzero code is treated as failure and yields an empty string after a warning.
      if (result != 0)
      {
         Log.Collect.Warn($"Failed with error code {result}");
         return string.Empty;
      }

      return serialNumber.ToString();
   }

   /// <summary>
   /// Executes a pressure scan
   /// </summary>
   public unsafe int[,]? Read()
   {
      fixed (float* pressures = _readValues)
      {
         //  Perform the scan
         if (FSA.fsat7Scan(Connection, pressures, (int*)IntPtr.Zero) == 0)
         {
            // A zero result from the scan means there is no frame, and the streamer skips that
            // tick.
            return null;
         }
      }

      var readValues = new int[Columns, Rows];
      for (int row = 0; row < Rows; row++)
      for (int column = 0; column < Columns; column++)
      {
         // The scan buffer is row-major: cell (column, row) sits at row * Columns + column; for
         // example, with 16 columns, column 3 of row 2 is index 35.
         var valueOrig = _readValues[row * Columns + column];
         // Readings under 10% of Maximum are zeroed; for example, with Maximum 50, anything below
         // 5 becomes 0.
         if (valueOrig < Maximum * 0.1)
         {
            readValues[column, row] = 0;
            continue;
         }

         readValues[column, row] = ValueConverter(valueOrig);
      }

      return readValues;
   }

   private static Func<float, int> ValidateUnits(string units, float maximum)
   {
      switch (units)
      {
         // Percent readings scale to the device maximum and truncate: 37.5 with maximum 80 gives
         // (int)(0.375 * 80) = 30. Psi readings are only truncated.
         case "%": return (readValue) => (int)((readValue * 0.01) * (maximum));
         case "psi": return (readValue) => (int)(readValue);
         default: throw new NotSupportedException($"Unsupported unit of pressure: {units}");
      }
   }
}
