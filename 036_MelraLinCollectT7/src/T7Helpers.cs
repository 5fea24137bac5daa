/*
 * Wraps the native FSA calls for T7 devices: it lists device handles, keeps the SDK initialized
 * through counted scopes, and opens per-device connections that read a grid of float cells into
 * integers. Device enumeration is serialized by a shared lock, and the native list is always
 * released after its handles are copied out. The first live SdkInitializeScope initializes the
 * SDK, and the SDK is uninitialized when the shared count falls to zero. Each T7DeviceConnection
 * reads its range, units and grid size once at construction and reuses one buffer for every scan.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelraLin.Win32;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.T7
{
    /// <summary>
    ///     Wraps the T7 SDK calls in a managed wrapper.
    /// </summary>
    internal static class T7Helpers
    {
        /// <summary>
        /// Held for the whole of EnumerateDevices, so only one native list is created, walked and
        /// destroyed at a time.
        /// </summary>
        private static readonly object Lock = new object();

        public static unsafe List<nint> EnumerateDevices()
        {
            lock (Lock)
            {
                void** nativeList = (void**)FSA.fsat7CreateList();

                try
                {
                    var managedList = new List<nint>();
                    // A null list or a null first entry ends the loop at once, so an empty managed
                    // list is returned; otherwise every handle before the terminating null is
                    // kept.
                    for (var entryPtr = nativeList; entryPtr != null && *entryPtr != null; ++entryPtr) // Expected to be null terminated list of device handles
                    {
                        managedList.Add((nint)(*entryPtr));
                    }

                    return managedList;
                }
                finally
                {
                    // Runs even if copying throws, so the native list is destroyed on every path.
                    FSA.fsat7DestroyList(nativeList);
                }
            }
        }

        public class SdkInitializeScope : IDisposable
        {
            /// <summary>
            /// Shared by all scopes; it counts the scopes that have not yet been disposed or
            /// finalized.
            /// </summary>
            private static int _counter;

            public SdkInitializeScope()
            {
                // Only the scope that takes the count from 0 to 1 initializes the SDK; a result
                // other than 1 is thrown with its code.
                if (System.Threading.Interlocked.Increment(ref _counter) == 1)
                {
                    var result = FSA.fsat7Initialize();
                    if (result != 1)
                    {
                        throw new FSAException("Failed to initialize SDK", result);
                    }
                }
            }

            ~SdkInitializeScope()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // With two live scopes, the first dispose takes the count from 2 to 1 and does
                // nothing; the second takes it to 0 and uninitializes.
                if (System.Threading.Interlocked.Decrement(ref _counter) <= 0)
                {
                    FSA.fsat7Uninitialize();
                }
            }
        }

        public class T7DeviceConnection : IDisposable
        {
            /// <summary>
            ///     This is a persistent buffer to save on GC allocations/deallocations.  There is a significant amount of data flowing through
            ///     this, so shave off what you can.
            /// </summary>
            private readonly float[] _readValues;

            public unsafe T7DeviceConnection(nint device, bool loadCalibration)
            {
                // If the native create returns zero, the range, units, dimensions and _readValues
                // keep their defaults, and _readValues stays null.
                Connection = (IntPtr)FSA.fsat7Create((void*)device, loadCalibration ? 1 : 0);
                if (Connection != IntPtr.Zero)
                {
                    Minimum = FSA.fsat7GetMinimum((void*)Connection);
                    Maximum = FSA.fsat7GetMaximum((void*)Connection);
                    var sb = new StringBuilder(32);
                    FSA.fsat7GetUnits((void*)Connection, sb);
                    Units = sb.ToString();

                    Columns = FSA.fsat7GetColumnCount((void*)Connection);
                    Rows = FSA.fsat7GetRowCount((void*)Connection);

                    // Sized once to Rows * Columns in row-major order and overwritten by each
                    // Read.
                    _readValues = new float[Rows * Columns];
                }
            }

            ~T7DeviceConnection()
            {
                Dispose(false);
            }

            public int Columns { get; }

            public nint Connection { get; set; }

            public float Maximum { get; }

            public float Minimum { get; }

            public int Rows { get; }

            public string Units { get; set; }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public unsafe string GetSerialNumber()
            {
                if (Connection == IntPtr.Zero)
                {
                    return string.Empty;
                }

                var sb = new StringBuilder(1024);
                // A non-zero return is treated as failure, logged, and turned into an empty
                // string.
                var retVal = FSA.fsat7GetSerialNumber((void*)Connection, sb);
                if (retVal != 0)
                {
                    Log.Collect.Warn($"Failed with error code {retVal}");
                    return string.Empty;
                }

                return sb.ToString();
            }

            public unsafe int[,] Read()
            {
                fixed (float* valuesPtr = _readValues)
                {
                    // The buffer stays pinned only while the SDK fills it; a cell count of 0 means
                    // no scan data, and null is returned.
                    var cellCount = FSA.fsat7Scan((void*)Connection, valuesPtr, null);
                    if (cellCount == 0)
                    {
                        return null;
                    }
                }

                // The result is indexed [column, row], while the buffer is row-major; with 4
                // columns, row 1, column 2 reads buffer index 6.
                var data = new int[Columns, Rows];
                for (var rowIndex = 0; rowIndex < Rows; rowIndex++)
                {
                    for (var colIndex = 0; colIndex < Columns; colIndex++)
                    {
                        var col = colIndex;
                        var row = rowIndex;
                        // Each cell is scaled by Maximum, as in T7DeviceConnection, so a zero
                        // reading stays zero. For example, 0.5 with Maximum 100 gives 50. The
                        // cast to int truncates toward zero.
                        var val = _readValues[row * Columns + col] * Maximum;
                        data[colIndex, rowIndex] = (int)val;
                    }
                }

                return data;
            }

            protected virtual unsafe void Dispose(bool disposing)
            {
                if (Connection != IntPtr.Zero)
                {
                    FSA.fsat7Destroy((void*)Connection);
                }

                // Zeroing the handle keeps a later Dispose or finalizer from destroying the same
                // connection again.
                Connection = IntPtr.Zero;
            }
        }
    }
}
