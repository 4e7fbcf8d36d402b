// Stand-in for the Windows Bluetooth LE device types (Windows.Devices.Bluetooth) and the
// namespaces src/ imports without using them, for the tests on Linux.
using System;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode { Cached, Uncached }

    public class BluetoothLEDevice : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement { }

namespace Windows.Devices.Enumeration { }
