/*
 * Reads force plate data on a background thread and passes each batch to registered listeners.
 * Bind must be called before StartRetrievingData, which starts the device measuring and launches
 * one reader thread. The thread and the stop methods share the _isRetrieving flag. The loop runs
 * until the flag is cleared or a read or listener throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.Common;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.ForcePlate
{
    public class ForcePlateDataWorker : IDisposable
    {
        private const int ReadBufferTimeOut = 100;
        private IForcePlateDevice _forcePlate;
        private List<IForcePlateListener> _listeners = new List<IForcePlateListener>();
        private Thread _retrieveThread;
        private bool _isRetrieving;

        public void Bind(IForcePlateDevice forcePlateDevice)
        { 
            _forcePlate = forcePlateDevice;
        }

        public void StartRetrievingData()
        {
            if (_forcePlate == null)
            {
                throw new Exception("Cannot start retrieving data. DeviceOutputWorker is not bound to any device. Use the method Bind() first.");
            }
            // StartMeasuring is called on every call, even while a reader thread is already
            // running; only the thread creation is guarded by the flag.
            _forcePlate.StartMeasuring();
            if (!_isRetrieving)
            {
                _isRetrieving = true;
                _retrieveThread = new Thread(RetrieveDataInnerLoop) {Name = "ForceplateDataWorker Device output worker"};
                     _retrieveThread.SetApartmentState(ApartmentState.MTA);
                     _retrieveThread.Start();
            }
        }

        public void StopRetrievingData()
        {
            // The flag is cleared first so the loop ends at its next check; ThreadHelper then
            // waits for the thread or aborts it.
            _isRetrieving = false;
            if (_forcePlate != null) _forcePlate.StopMeasuring();
            if (_retrieveThread != null && _retrieveThread.IsAlive)
            {
                ThreadHelper.TryWaitThenAbortThread(_retrieveThread);
            }
        }

        private void RetrieveDataInnerLoop()
        {
            try
            {
                while (_isRetrieving)
                {
                    // A null result means no batch was returned, and the loop simply reads again.
                    var data = _forcePlate.ReadBuffer(ReadBufferTimeOut);
                    if (data != null)
                        HandleData(data);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the device or from a listener ends the loop and is only
                // logged at debug level.
                Log.Debug("Could not retrieve data from force plate. " + ex);
            }
            finally
            {
                // Clearing the flag here lets a later StartRetrievingData start a fresh thread
                // after a failure.
                _isRetrieving = false;
            }
        }

        private void HandleData(IDataVector[] data)
        {
            // Listeners run on the reader thread in the order they were added, and each gets the
            // same array.
            foreach (var listener in _listeners)
            {
                listener.DataReady(data);
            }
        }

        public void AddOutputListener(IForcePlateListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveOutputListener(IForcePlateListener listener)
        {
            _listeners.Remove(listener);
        }

        public void Dispose()
        {
            StopRetrievingData();
            _isRetrieving = false;
            ThreadHelper.TryWaitThenAbortThread(_retrieveThread);
            _listeners.Clear();
            _listeners = null;
            _forcePlate = null;
        }
    }
}
