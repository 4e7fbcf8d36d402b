// Stand-in for the Windows Bluetooth LE device types (Windows.Devices.Bluetooth) and the
// namespaces src/ imports without using them, for the tests on Linux.
using System;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode { Cached, Uncached }

    public class BluetoothLEDevice : IDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() => Disposed = true;
    }
}

namespace Windows.Devices.Bluetooth.Advertisement { }

namespace Windows.Devices.Enumeration { }
