/*
 * Tracks the system's audio devices and which ones the caller has claimed, and raises events when
 * that set changes. Refresh fetches the current device list, compares it by ID with the stored
 * list, raises DeviceAdded and DeviceRemoved for the differences, merges the change into
 * AllAudioDevices and then raises Updated. The constructor runs Refresh once and hooks it to the
 * utility's device-change notification. UseAudioDevice and FreeAudioDevice edit the in-use list
 * and raise Updated.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TelnoRen.Utilities.Audio;

namespace TelnoRen.Model.AudioInput
{
    public class AudioDeviceModel : IDisposable
    {
        #region Private Instance Vars
        private readonly bool _exclusiveMode;
        private readonly AudioUtils _audioUtils;
        #endregion

        public AudioDeviceModel(bool exclusiveMode)
        {
            _exclusiveMode = exclusiveMode;

            _audioUtils = new AudioUtils();
            // Refresh then runs on every device-change notification from the utility for as long
            // as this object is alive.
            _audioUtils.AudioDevicesChanged += Refresh;

            // Both lists must exist before the first Refresh, which reads AllAudioDevices. No
            // outside handler can be attached during the constructor, so the DeviceAdded calls
            // from this initial load reach only the no-op default.
            AllAudioDevices = new List<AudioDevice>();
            InuseAudioDevices = new List<AudioDevice>();

            Refresh ();
        }

        public List<AudioDevice> AllAudioDevices { get; private set; }

        public List<AudioDevice> InuseAudioDevices { get; private set; }

        public IEnumerable<AudioDevice> FreeAudioDevices {

            get { return from a in AllAudioDevices
                         where _exclusiveMode && !InuseAudioDevices.Contains(a)
                         select a; }
        }

        #region Updated
        /// <summary>
        /// Starts as a no-op delegate so Refresh and the Use/Free methods can invoke it without a
        /// null check.
        /// </summary>
        private Action _updateAction = () => {};

        public event Action Updated {
            // Lock-free add. It builds the combined delegate from the value it last read, and
            // CompareExchange stores it only if the field still holds that value. If another
            // thread changed the field first, the loop retries with the newer value, so concurrent
            // subscriptions are not lost.
            add {
                var current = _updateAction;
                Action computedValue;

                do {
                    computedValue = current;
                    var oldValue = current;
                    current = System.Threading.Interlocked.CompareExchange<Action>(
                        ref _updateAction, (Action)Delegate.Combine(computedValue, value), oldValue);
                } while (current != computedValue);
            }
            // Same retry loop as add, but removes the handler. The no-op default stays in the
            // chain.
            remove {
                var current = _updateAction; Action computedValue;

                do {
                    computedValue = current;
                    var oldValue = current;
                    current = System.Threading.Interlocked.CompareExchange<Action>(
                        ref _updateAction, (Action)Delegate.Remove(computedValue, value), oldValue);
                } while (current != computedValue);
            }
        }
        #endregion

        #region DeviceRemoved
        private Action<AudioDevice> _deviceRemovedAction = a => {};

        public event Action<AudioDevice> DeviceRemoved {
            add {
                var current = _deviceRemovedAction;
                Action<AudioDevice> computedValue;

                do {
                    computedValue = current;
                    var oldValue = current;
                    current = System.Threading.Interlocked.CompareExchange<Action<AudioDevice>>(
                        ref _deviceRemovedAction, (Action<AudioDevice>)Delegate.Combine(computedValue, value), oldValue);
                } while (current != computedValue);
            }
            remove {
                var current = _deviceRemovedAction; Action<AudioDevice> computedValue;

                do {
                    computedValue = current;
                    var oldValue = current;
                    current = System.Threading.Interlocked.CompareExchange<Action<AudioDevice>>(
                        ref _deviceRemovedAction, (Action<AudioDevice>)Delegate.Remove(computedValue, value), oldValue);
                } while (current != computedValue);
            }
        }
        #endregion

        #region DeviceAdded
        private Action<AudioDevice> _deviceAddedAction = a => { };

        public event Action<AudioDevice> DeviceAdded {
            add {
                var current = _deviceAddedAction;
                Action<AudioDevice> computedValue;

                do {
                    computedValue = current;
                    var oldValue = current;
                    current = System.Threading.Interlocked.CompareExchange<Action<AudioDevice>>(
                        ref _deviceAddedAction, (Action<AudioDevice>)Delegate.Combine(computedValue, value), oldValue);
                } while (current != computedValue);
            }
            remove {
                var current = _deviceAddedAction; Action<AudioDevice> computedValue;

                do {
                    computedValue = current;
                    var oldValue = current;
                    current = System.Threading.Interlocked.CompareExchange<Action<AudioDevice>>(
                        ref _deviceAddedAction, (Action<AudioDevice>)Delegate.Remove(computedValue, value), oldValue);
                } while (current != computedValue);
            }
        }
        #endregion

        public void Refresh()
        {
            // Devices are matched by ID, not by instance. With stored IDs {A, B} and fetched IDs
            // {B, C}, DeviceAdded fires for C and DeviceRemoved fires for A.
            var newAllAudioDevices = AudioUtils.GetDevices();

            // These ID queries are deferred, so each Contains check below enumerates its source
            // again.
            var newAllAudioDevicesIds = from a in newAllAudioDevices select a.ID;
            var existingAudioDevicesIds = from a in AllAudioDevices select a.ID;

            var removedDevices = (from a in AllAudioDevices select a).Where (a => !newAllAudioDevicesIds.Contains(a.ID)).ToList ();
            var addedDevices = (from a in newAllAudioDevices select a).Where (a => !existingAudioDevicesIds.Contains(a.ID)).ToList ();

            // Added and removed events fire before AllAudioDevices is changed, so handlers still
            // see the previous list.
            foreach (var audioDevice in addedDevices)
            {
                _deviceAddedAction (audioDevice);
            }

            foreach (var audioDevice in removedDevices)
            {
                _deviceRemovedAction (audioDevice);
            }

            AllAudioDevices.AddRange(from a in newAllAudioDevices where !AllAudioDevices.Contains(a) select a);
            AllAudioDevices.RemoveAll(a => removedDevices.Contains(a));

            // Fires after the list has been updated, so Updated handlers see the merged result.
            _updateAction ();
        }

        public void UseAudioDevice(AudioDevice audioDevice)
        {
            // There is no duplicate check, so claiming the same device twice adds it twice.
            InuseAudioDevices.Add(audioDevice);
            _updateAction ();
        }

        public void FreeAudioDevice(AudioDevice audioDevice)
        {
            // List.Remove drops only the first matching entry and does nothing if the device is
            // absent. Updated is raised either way.
            InuseAudioDevices.Remove(audioDevice);
            _updateAction ();
        }

        public void Dispose()
        {
        }
    }
}
