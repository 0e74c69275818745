/*
 * Wraps one PIE HID key panel, through either the 32-bit or the 64-bit library, and turns its raw
 * reports into key-down and key-up calls on XKeysManager. Each key has a KeyState in _keyState,
 * built column by column in Init. HandlerPIEHidData decodes incoming data bit by bit, while a
 * background thread in KeyTimer repeats key-down for keys held longer than KeyPressTimeout. A
 * key-down lights the key blue when the manager reports it handled and red otherwise, and key-up
 * turns both lights off.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using evdaro.Settings;

namespace evdaro.XKeys
{
    public class XKeysDevice : PIEHid32Net.PIEErrorHandler, PIEHid32Net.PIEDataHandler, PIEHid64Net.PIEErrorHandler, PIEHid64Net.PIEDataHandler
    {
        internal byte[] WriteBytes;
        private readonly XKeysManager _manager;

        private readonly PIEHid32Net.PIEDevice _xkeys32Device;
        private readonly PIEHid64Net.PIEDevice _xkeys64Device;

        private KeyState[] _keyState;

        internal readonly XKeysDeviceSettings Settings;

        public XKeysDevice(XKeysManager manager, PIEHid32Net.PIEDevice device, XKeysDeviceSettings settings)
        {
            _manager = manager;
            Settings = settings;
            _xkeys32Device = device;
            device.SetErrorCallback(this);
            device.SetDataCallback(this);
            device.callNever = false;
            // SetBacklight clears and reuses this buffer for every report, so it is sized once to
            // the device's write length.
            WriteBytes = new byte[device.WriteLength];

            Init();
        }
      
        public XKeysDevice(XKeysManager manager, PIEHid64Net.PIEDevice device, XKeysDeviceSettings settings)
        {
            _manager = manager;
            Settings = settings;
            _xkeys64Device = device;
            device.SetErrorCallback(this);
            device.SetDataCallback(this);
            device.callNever = false;
            WriteBytes = new byte[device.WriteLength];

            Init();
        }

        private void Init()
        {
            // Keys are numbered column by column from 1, with 1-based row and column. Example:
            // with 6 rows, the key at column 2, row 3 gets number 9 and sits at index 8.
            _keyState = new KeyState[Settings.Columns*Settings.Rows];

            int keyNumber = 1; 
            for (int column = 0; column < Settings.Columns; column++)
            {
                for (int row = 0; row < Settings.Rows; row++)
                {
                    _keyState[keyNumber - 1] = new KeyState(keyNumber, row + 1, column + 1);
                    keyNumber++;
                }
            }


            foreach (var keyState in _keyState)
            {
                SetBacklight(keyState, BacklightModes.Blue, false);
                SetBacklight(keyState, BacklightModes.Red, false);
            }

            // The repeat thread is a background thread, so it does not keep the process alive; it
            // starts only after every backlight has been switched off.
            var thread = new Thread(KeyTimer) { IsBackground = true };
            thread.Start();
        }

        internal void SetBacklight(KeyState key, BacklightModes mode, bool on)
        {
            for (int i = 0; i < WriteBytes.Length; i++)
            {
                WriteBytes[i] = 0;
            }

            // The red light of a key is addressed by adding an offset to its index: 32 for a
            // 24-key grid, 80 otherwise. Example: with 4 columns of 6 rows, the key at column 2,
            // row 3 has XKeyIndex (2-1)*8 + (3-1) = 10, so its blue light is 10 and its red light
            // is 42.
            int x = Settings.Columns * Settings.Rows == 24 ? 32 : 80;

            WriteBytes[1] = 0xb5; //this sets the backlight
            WriteBytes[2] = (byte)(key.XKeyIndex + 
                (mode == BacklightModes.Red ? x : 0));
            WriteBytes[3] = on ? (byte)1 : (byte)0;

            if (_xkeys32Device != null)
            {
                _xkeys32Device.WriteData(WriteBytes);
            }
            else if (_xkeys64Device != null)
            {
                _xkeys64Device.WriteData(WriteBytes);
            }
        }

        private void KeyTimer()
        {
            while(true)
            {
                try
                {
                    var now = DateTime.Now;
                    // A held key fires again each time KeyPressTimeout seconds have passed since
                    // its last key-down, checked every 10 milliseconds. Setting IsDown resets
                    // LastKeyDown to MinValue, and the data handler then stamps it with the press
                    // time, so the first repeat waits a full interval.
                    var list = _keyState.Where(o => o.IsDown && 
                        now.Subtract(o.LastKeyDown).TotalSeconds >= Settings.KeyPressTimeout).ToList();

                    foreach (var state in list)
                    {
                        state.LastKeyDown = now;
                        SetKeyDown(state);
                    }
                    Thread.Sleep(10);
                } 
                catch(ThreadAbortException)
                {
                    break;
                }
            }
        }

        public void HandlePIEHidError(PIEHid32Net.PIEDevice sourceDevices, int error)
        {
        }

        public void HandlePIEHidError(PIEHid64Net.PIEDevice sourceDevices, long error)
        {
        }

        public void HandlePIEHidData(byte[] data, PIEHid32Net.PIEDevice sourceDevice, int error)
        {
            HandlerPIEHidData(data, error);
        }

        public void HandlePIEHidData(byte[] data, PIEHid64Net.PIEDevice sourceDevice, int error)
        {
            HandlerPIEHidData(data, error);
        }

        private void HandlerPIEHidData(byte[] data, int error)
        {
            // Only reports with 0 or 1 in data[2] are decoded; key bytes start at data[3], one
            // byte per column, and bit row-1 holds each row. Example: if data[3] is 0x05, rows 1
            // and 3 of column 1 are down.
            if (data[2] != 0 && data[2] != 1)
            {
                return;
            }

            const int start = 3;
            for (int column = 1; column <= Settings.Columns; column++)
            {
                for (int key = 1; key <= Settings.Rows; key++)
                {
                    var state = GetState(data[column + start - 1], key - 1);

                    var keyState = _keyState.FirstOrDefault(o => o.Row == key && o.Column == column);
                    // Only changes act here, so a key that stays down is not reported again by
                    // this handler; repeats come from KeyTimer.
                    if (keyState != null && keyState.IsDown != state)
                    {
                        keyState.IsDown = state;
                        if (state)
                        {
                            keyState.LastKeyDown = DateTime.Now;
                            SetKeyDown(keyState);
                        }
                        else
                        {
                            SetKeyUp(keyState);
                        }
                    }
                }
            }
        }

        private void SetKeyDown(KeyState key)
        {
            // The manager's answer is XKeysKeyEventArgs.IsHandled, so a key-down that no
            // subscriber handles lights red.
            if(_manager.OnKeyDown(this, key))
            {
                SetBacklight(key, BacklightModes.Blue, true);
            }
            else
            {
                SetBacklight(key, BacklightModes.Red, true);
            }
        }

        private void SetKeyUp(KeyState key)
        {
            _manager.OnKeyUp(this, key);
            SetBacklight(key, BacklightModes.Blue, false);
            SetBacklight(key, BacklightModes.Red, false);
        }

        internal static bool GetState(byte keyData, int i)
        {
            var bit = (keyData & (1 << i));
            return bit != 0;
        }
    }

    [Serializable, TypeConverter(typeof(ExpandableConverter<XKeysDeviceSettings>))]
    public class XKeysDeviceSettings
    {
        public int DeviceNumber { get; set; } = 1;

        public int Columns { get; set; } = 4;

        public int Rows { get; set; } = 6;

        public float KeyPressTimeout { get; set; } = 0.1f;
    }
}
