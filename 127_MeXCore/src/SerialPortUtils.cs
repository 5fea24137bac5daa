/*
 * Checks serial ports for an attached device. checkMexAttached opens the configured port, sends a
 * clear command and a start byte, then flushes both buffers. It sends another start byte, waits,
 * and returns true only if exactly one frame's worth of bytes has arrived. findCOMPorts tries
 * opening COM1 through COM10 and lists the names that open.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace MeXCore
{
    public class SerialPortUtils
    {
        public static bool checkMexAttached(BrisaVoSettings settings)
        {
            // BytesInFrame is written back into the caller's settings as a side effect; for
            // example, a 16x16 device with 2 bytes per sensor gives 512.
            settings.BytesInFrame = settings.DeviceSize.Height * settings.DeviceSize.Width * settings.BytesPerSensor;

            SerialPort mexPort = new SerialPort(settings.PortName, settings.BaudRate, settings.ParityType, settings.DataBits, settings.StopBitsType);
            mexPort.ReadBufferSize = settings.ReadBufferSize;
            mexPort.WriteBufferSize = settings.WriteBufferSize;

            // Only IOException is caught here; the "Still not empty" exception and any other
            // exception reach the caller after the finally block closes the port.
            try
            {
                if (mexPort.IsOpen)
                    mexPort.Close();

                mexPort.Open();

                // Empty buffer
                mexPort.DiscardInBuffer();
                // Empty Write buffer
                mexPort.DiscardOutBuffer();

                // Send clear command
                mexPort.Write("N0001\n");
                // Send start command
                mexPort.Write(" ");
                // Wait for buffering
                Thread.Sleep(500);
                // Empty input buffer
                mexPort.DiscardInBuffer();
                // Empty Write buffer
                mexPort.DiscardOutBuffer();

                // Whether there's left buffer during this process
                if (mexPort.BytesToRead > 0)
                    throw new Exception("Still not empty");

                // Resume send start command
                mexPort.Write(" ");
                // Wait for buffering (of size bytesBuf bytes)
                Thread.Sleep(Math.Max(100, settings.MsToWait * 2));

                // The count must match exactly, so too few bytes (a slow or absent device) and too
                // many both give false.
                if (mexPort.BytesToRead != settings.BytesInFrame)
                {
                    mexPort.Close();
                    return false;
                }

                mexPort.Close();

                return true;
            }
            catch (System.IO.IOException)
            {
                // In this case port might not valid
            }
            finally
            {
                if (mexPort.IsOpen)
                    mexPort.Close();
            }

            // Reached only when an IOException was caught above.
            return false;
        }


        public static List<string> findCOMPorts(BrisaVoSettings settings)
        {
            List<string> availablePorts = new List<string>();

            // Names are built by appending 1 to 10 to "COM", so higher-numbered ports are never
            // probed.
            int maxPortNum = 10;

            int testPortNum = 1;
            while (testPortNum <= maxPortNum)
            {
                string testPortName = "COM" + testPortNum;

                SerialPort mexPort = new SerialPort(testPortName, settings.BaudRate, settings.ParityType, settings.DataBits, settings.StopBitsType);
                mexPort.ReadBufferSize = settings.ReadBufferSize;
                mexPort.WriteBufferSize = settings.WriteBufferSize;

                try
                {
                    // A port counts as available as soon as it opens; no data is exchanged, so
                    // this does not show the device is present.
                    mexPort.Open();
                    availablePorts.Add(testPortName);
                    mexPort.Close();
                }
                catch (System.IO.IOException)
                {
                    // exceptions are not considered as available port
                }
                catch (UnauthorizedAccessException)
                {
                    // ports held open elsewhere are not considered as available port
                }

                testPortNum++;
            }

            return availablePorts;
        }



        public static void findCOMPortsST(BrisaVoSettings settings, List<string> availablePorts)
        {
        }
    }
}
