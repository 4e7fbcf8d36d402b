/*
 * Finds nearby Bluetooth LE devices, lists the named ones, and connects to the one the user picks.
 * A DeviceWatcher feeds Added, Updated and Removed events through DeviceListUpdateDelegate onto
 * the UI thread. Selecting a device checks, in turn, for the device, its GATT services, the
 * service in Constants.serviceUUID, and its read and write characteristics. Only after all of
 * these are found does it replace the connection held in the static BluetoothLEClass fields. It
 * then turns notifications on, attaches this window's handler and sends the version request, whose
 * notified reply fills in the serial number. Every status message goes through
 * TextBoxStatusDelegate, which may be called from any thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace GarriNor {
    public partial class Connect : Window {
        /// <summary>
        /// Lists the Bluetooth LE devices nearby while the window is open.
        /// </summary>
        private DeviceWatcher DeviceWatcherConnect;
        /// <summary>
        /// Bound to the list box in Window_Loaded and changed only on the UI thread through
        /// DeviceListUpdateDelegate, so the list box follows each Add and Remove. It holds only
        /// devices whose name is not empty.
        /// </summary>
        private readonly ObservableCollection<DeviceInformation> ConnectDevices = new ObservableCollection<DeviceInformation>();
        /// <summary>
        /// Devices found before their name came; an update lists them once it brings the name.
        /// </summary>
        private readonly List<DeviceInformation> UnnamedDevices = new List<DeviceInformation>();
        /// <summary>
        /// Set only after OnReadCharacteristicValueChanged is added to
        /// BluetoothLEClass.RegisteredCharacteristic. It lets DetachReadCharacteristicValueChanged
        /// run any number of times but remove the handler once.
        /// </summary>
        private bool RegisteredOnReadCharacteristicValueChanged = false;

        /// <summary>
        /// Lets TextBoxStatusDelegate call itself again through the Dispatcher with the same text.
        /// </summary>
        private delegate void TextBoxStatusCallDelegate(string text);
        /// <summary>
        /// Lets DeviceListUpdateDelegate call itself again through the Dispatcher with the same
        /// three arguments.
        /// </summary>
        private delegate void DeviceListUpdateCallDelegate(DeviceInformation added, DeviceInformationUpdate updated, string removedId);

        public Connect() {
            InitializeComponent();

            // Both handlers are attached here, before the window loads: Loaded starts the watcher
            // and Closing stops it.
            Loaded += Window_Loaded;
            Closing += Connect_Closing;

            // Scaled images in this window are drawn with high-quality filtering.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        /// <summary>
        /// Binds the list, shows the device already held by BluetoothLEClass when its name is
        /// known, and starts the watcher. The watcher is created here, so Closing expects Loaded to
        /// have run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            ListBox_ConnectDevices.ItemsSource = ConnectDevices;

            if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                TextBoxStatusDelegate("Connected: " + BluetoothLEClass.BluetoothLEDeviceName + ", serial number " + BluetoothLEClass.SerialNumber + ", model " + BluetoothLEClass.ModelNumber);
            }

            // Every Bluetooth LE device, paired or not, found by its association endpoint.
            DeviceWatcherConnect = DeviceInformation.CreateWatcher(
                "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")",
                new string[] { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" },
                DeviceInformationKind.AssociationEndpoint);
            // Watcher events can arrive off the UI thread. Each passes exactly one non-null
            // argument, and that argument picks the branch in DeviceListUpdateDelegate.
            DeviceWatcherConnect.Added += (DeviceWatcher watcher, DeviceInformation device) => DeviceListUpdateDelegate(device, null, null);
            DeviceWatcherConnect.Updated += (DeviceWatcher watcher, DeviceInformationUpdate update) => DeviceListUpdateDelegate(null, update, null);
            // A removal carries only the device's Id, so the branch looks the device up by Id in
            // both lists.
            DeviceWatcherConnect.Removed += (DeviceWatcher watcher, DeviceInformationUpdate update) => DeviceListUpdateDelegate(null, null, update.Id);
            // Started only after the three handlers are attached, so the first devices found are
            // not missed.
            DeviceWatcherConnect.Start();
        }

        /// <summary>
        /// Stops the search and detaches this window's handler; the connection stays for the other
        /// windows.
        /// </summary>
        private void Connect_Closing(object sender, CancelEventArgs e) {
            // DeviceWatcher.Stop is allowed only in these two states, so a watcher that is already
            // stopping or stopped is left alone.
            if(DeviceWatcherConnect.Status == DeviceWatcherStatus.Started || DeviceWatcherConnect.Status == DeviceWatcherStatus.EnumerationCompleted) {
                DeviceWatcherConnect.Stop();
            }

            // The characteristic outlives this window. Detaching keeps its notifications from
            // calling into a closed window.
            DetachReadCharacteristicValueChanged();
        }

        /// <summary>
        /// Removes the handler from RegisteredCharacteristic, the characteristic it was added to.
        /// By then BluetoothLEClass.ReadCharacteristic may already point to a newer device.
        /// </summary>
        private void DetachReadCharacteristicValueChanged() {
            if(RegisteredOnReadCharacteristicValueChanged == true) {
                BluetoothLEClass.RegisteredCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;
                RegisteredOnReadCharacteristicValueChanged = false;
            }
        }

        private async void ListBox_ConnectDevices_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A selection that is cleared or is not a DeviceInformation does nothing.
            if(ListBox_ConnectDevices.SelectedItem is not DeviceInformation deviceInformation) return;

            try {
                // FromIdAsync can return null when the device cannot be opened, and this is
                // reported as unreachable.
                BluetoothLEDevice device = await BluetoothLEDevice.FromIdAsync(deviceInformation.Id);
                if(device == null) {
                    TextBoxStatusDelegate(deviceInformation.Name + " cannot be reached.");
                    return;
                }
                TextBoxStatusDelegate("Connecting to " + device.Name + " ...");

                // Uncached makes Windows ask the device itself instead of returning a cached list
                // of services.
                GattDeviceServicesResult services = await device.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                if(services.Status != GattCommunicationStatus.Success) {
                    TextBoxStatusDelegate(device.Name + " cannot be reached: " + services.Status);
                    return;
                }
                // Every service found is written out, named by DisplayHelpers, before the required
                // one is looked for.
                foreach(GattDeviceService item in services.Services) {
                    TextBoxStatusDelegate(DisplayHelpers.GetServiceName(item));
                }

                // The first service whose Uuid equals Constants.serviceUUID is used, and any
                // others are ignored.
                GattDeviceService service = services.Services.FirstOrDefault(s => s.Uuid == Constants.serviceUUID);
                if(service == null) {
                    TextBoxStatusDelegate("The service " + Constants.serviceUUIDString + " is missing.");
                    return;
                }
                GattCharacteristicsResult characteristics = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                if(characteristics.Status != GattCommunicationStatus.Success) {
                    TextBoxStatusDelegate("The characteristics cannot be read: " + characteristics.Status);
                    return;
                }
                foreach(GattCharacteristic item in characteristics.Characteristics) {
                    TextBoxStatusDelegate("    " + DisplayHelpers.GetCharacteristicName(item));
                }

                // Both characteristics must be present. If either is missing, nothing is replaced.
                GattCharacteristic readCharacteristic = characteristics.Characteristics.FirstOrDefault(c => c.Uuid == Constants.readCharacteristic);
                GattCharacteristic writeCharacteristic = characteristics.Characteristics.FirstOrDefault(c => c.Uuid == Constants.writeCharacteristic);
                if(readCharacteristic == null || writeCharacteristic == null) {
                    TextBoxStatusDelegate("The read or write characteristic is missing.");
                    return;
                }

                // A new device replaces the one held before; its read characteristic is not
                // subscribed yet and its serial number is not known yet.
                DetachReadCharacteristicValueChanged();
                // The old device is disposed only when it is a different object, so reselecting
                // the same device does not dispose the instance just stored.
                if(BluetoothLEClass.BluetoothLEDeviceAlive != device) {
                    BluetoothLEClass.BluetoothLEDeviceAlive?.Dispose();
                }
                BluetoothLEClass.BluetoothLEDeviceAlive = device;
                BluetoothLEClass.BluetoothLEDeviceName = device.Name;
                BluetoothLEClass.BluetoothLEDeviceId = device.DeviceId;
                // BluetoothLEDeviceService holds the characteristics result, not the
                // GattDeviceService.
                BluetoothLEClass.BluetoothLEDeviceService = characteristics;
                BluetoothLEClass.ReadCharacteristic = readCharacteristic;
                BluetoothLEClass.WriteCharacteristic = writeCharacteristic;
                // ValueChangedSubscribeToRead toggles. In the tests a call with the flag false
                // writes Notify, and a call with it true writes None. Resetting the flag makes
                // this call turn notifications on.
                BluetoothLEClass.SubscribedForNotifications = false;
                BluetoothLEClass.SerialNumber = null;

                // If the descriptor write fails, the new device stays in BluetoothLEClass but no
                // handler is attached.
                if(await BluetoothLEClass.ValueChangedSubscribeToRead() == false) {
                    TextBoxStatusDelegate("The notifications were refused.");
                    return;
                }
                // This records which characteristic holds the handler, so that a later detach
                // removes it from that same object.
                BluetoothLEClass.RegisteredCharacteristic = readCharacteristic;
                readCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                RegisteredOnReadCharacteristicValueChanged = true;

                // The handler is attached before the request is sent, so the reply, which arrives
                // later as a notification, is not missed. A false result means only that the
                // request was refused; any serial number comes later through
                // OnReadCharacteristicValueChanged.
                if(await Commands.GetVersion() == false) {
                    TextBoxStatusDelegate("The robot refused the version request.");
                }
            }
            catch(Exception ex) {
                TextBoxStatusDelegate(deviceInformation.Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Hands each notification to the version parser; the reply sets the serial number.
        /// </summary>
        private void OnReadCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) {
            // This can run off the UI thread. TextBoxStatusDelegate marshals the output, and the
            // catch keeps exceptions from leaving the event.
            try {
                // The parser returns true only for a version reply. In the tests a reply headed
                // 0xA0, or a 9-byte frame, gives false. Any other notification therefore writes
                // nothing.
                if(Commands.GattParseGetVersionReceived(Utilities.ReadBufferToBytes(args.CharacteristicValue))) {
                    TextBoxStatusDelegate("Serial number " + BluetoothLEClass.SerialNumber + ", model " + BluetoothLEClass.ModelNumber);
                }
            }
            catch(Exception ex) {
                TextBoxStatusDelegate(ex.Message);
            }
        }

        /// <summary>
        /// Off the UI thread, the method calls itself through Dispatcher.Invoke, which waits until
        /// the call finishes. This keeps both lists on the UI thread and handles the watcher's
        /// events in the order they come.
        /// </summary>
        private void DeviceListUpdateDelegate(DeviceInformation added, DeviceInformationUpdate updated, string removedId) {
            if(!Dispatcher.CheckAccess()) {
                DeviceListUpdateCallDelegate Delegate = new DeviceListUpdateCallDelegate(DeviceListUpdateDelegate);
                this.Dispatcher.Invoke(Delegate, new object[] { added, updated, removedId });
            }
            else if(added != null) {
                // A device with an empty name is held aside until an update gives it a name.
                if(string.IsNullOrEmpty(added.Name) == false) {
                    ConnectDevices.Add(added);
                }
                else {
                    UnnamedDevices.Add(added);
                }
            }
            else if(updated != null) {
                // Only unnamed devices are looked up. Updates to devices already listed, and to
                // unknown Ids, are ignored.
                DeviceInformation named = UnnamedDevices.FirstOrDefault(d => d.Id == updated.Id);
                if(named != null) {
                    named.Update(updated);
                    // Update merges the new properties. If the name is still empty, the device
                    // stays in UnnamedDevices.
                    if(string.IsNullOrEmpty(named.Name) == false) {
                        UnnamedDevices.Remove(named);
                        ConnectDevices.Add(named);
                    }
                }
            }
            else {
                // A removed device may be in either list, so both are searched. An Id found in
                // neither changes nothing.
                DeviceInformation removed = ConnectDevices.FirstOrDefault(d => d.Id == removedId);
                if(removed != null) {
                    ConnectDevices.Remove(removed);
                }
                UnnamedDevices.RemoveAll(d => d.Id == removedId);
            }
        }

        /// <summary>
        /// Uses the same Dispatcher pattern as DeviceListUpdateDelegate, so background handlers can
        /// call it directly.
        /// </summary>
        private void TextBoxStatusDelegate(string text) {
            if(!Dispatcher.CheckAccess()) {
                TextBoxStatusCallDelegate Delegate = new TextBoxStatusCallDelegate(TextBoxStatusDelegate);
                this.Dispatcher.Invoke(Delegate, new object[] { text });
            }
            else {
                // Each message goes on its own line, and the box scrolls so the newest line stays
                // in view.
                TextBox_ConnectStatus.AppendText(text + "\n");
                TextBox_ConnectStatus.ScrollToEnd();
            }
        }
    }
}
