using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using Windows.Security.Cryptography;
using System.Runtime.InteropServices.WindowsRuntime;



namespace GarriNor
{
    /// <summary>
    /// Static connection state shared by the whole app; every method reads or writes these fields
    /// instead of taking parameters.
    /// </summary>
    class BluetoothLEClass
    {
        public static BluetoothLEDevice BluetoothLEDeviceAlive;//This object will represent the paired BluetoothLE device.
        public static GattCharacteristicsResult BluetoothLEDeviceService;//This object will represent the services or characteristics exposed by the paired BluetoothLE device.

        public static String BluetoothLEDeviceName;//Name of the paired BluetoothLE module.
        public static String BluetoothLEDeviceId;//DeviceId of the paired BluetoothLE module.
        public static String ModelNumber;//Model Number of the paired BluetoothLE module.
        public static String SerialNumber;//Serial Number of the paired BluetoothLE module.

        public static GattCharacteristic ReadCharacteristic = null;//Characteristic to read for BluetoothLE Serial
        public static GattCharacteristic WriteCharacteristic = null;//Characteristic to write for BluetoothLE Serial
        public static byte[] GattReadBuffer;
        public static GattCharacteristic RegisteredCharacteristic;//We store the characteristic in which we will subscribe the notification in a global variable to unsubscribe it when exiting the application.
        public static GattPresentationFormat PresentationFormat = null;
        public static GattCharacteristic SelectedCharacteristic;
        public static bool SubscribedForNotifications = false;


        /// <summary>
        /// The notifications are turned off before the device is disposed, because writing the
        /// descriptor needs the device still connected. A device that has gone away throws on
        /// that write; it is disposed all the same.
        /// </summary>
        public static async Task Dispose()
        {
            if (SubscribedForNotifications)//If we were suscribed for Notifications 
            {
                try
                {
                    GattCommunicationStatus _status = await ReadCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);

                    if (_status == GattCommunicationStatus.Success)
                    {
                        // The flag stays set if turning notifications off fails, so a later call
                        // retries it.
                        SubscribedForNotifications = false;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (BluetoothLEDeviceService != null)
            {
                BluetoothLEDeviceService = null;
            }

            BluetoothLEDeviceAlive?.Dispose();// Dispose method cleans up unmanaged resources, so we no longer need to use any callbacks.
            BluetoothLEDeviceAlive = null;
        }

        /// <summary>
        /// Precondition: Data must not be null, because it is converted before the try block.
        /// </summary>
        public static async Task<bool> GattFastWriteCharacteristic(byte[] Data)
        {

            IBuffer _buffer = Data.AsBuffer();//Convert Byte array to windows buffers and assign it to characteristic

            try
            {
                // WriteWithoutResponse gets no acknowledgement from the device, so true only means
                // the write was handed off without an exception.
                await WriteCharacteristic.WriteValueAsync(_buffer, GattWriteOption.WriteWithoutResponse);

                return true;
            }
            catch (Exception)
            {

            }

            // Also reached when WriteCharacteristic is null, since the resulting exception is
            // caught above.
            return false;
        }

        /// <summary>
        /// Unlike the fast write, this one waits for the device to confirm the write; pData must
        /// not be null.
        /// </summary>
        public static async Task<bool> GattWriteCharacteristic(byte[] pData)
        {
            IBuffer _buffer = pData.AsBuffer();//Convert Byte array to windows buffers and assign it to characteristic

            try
            {

                if (await GattWriteBufferToSelectedCharacteristicAsync(_buffer))
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }


        public static async Task<bool> GattReadCharacteristic()
        {

            try
            {
                if (await GattReadBufferFromReadCharacteristicAsync())
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }




        /// <summary>
        /// Writes to WriteCharacteristic. Exceptions other than the filtered HResults reach the
        /// caller, and GattWriteCharacteristic catches them.
        /// </summary>
        public static async Task<bool> GattWriteBufferToSelectedCharacteristicAsync(IBuffer buffer)
        {
            try
            {
                // BT_Code: Writes the value from the buffer to the characteristic.
                if (WriteCharacteristic != null)
                {

                    var result = await WriteCharacteristic.WriteValueWithResultAsync(buffer);


                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex) when (ex.HResult == Constants.E_BLUETOOTH_ATT_INVALID_PDU)
            {
                return false;
            }
            catch (Exception ex) when (ex.HResult == Constants.E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED || ex.HResult == Constants.E_ACCESSDENIED)
            {
                return false;
            }

            // Reached only when WriteCharacteristic is null.
            return false;
        }

        public async static Task<bool> GattReadBufferFromReadCharacteristicAsync()
        {
            try
            {
                // BT_Code: Read the actual value from the device by using Uncached.
                if (ReadCharacteristic != null)
                {
                    // Uncached forces a fresh read from the device instead of returning the
                    // system's cached value.
                    GattReadResult result = await ReadCharacteristic.ReadValueAsync(BluetoothCacheMode.Uncached);
                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        // GattReadBuffer is replaced only on success; after a failed read it still
                        // holds the previous value.
                        CryptographicBuffer.CopyToByteArray(result.Value, out GattReadBuffer);
                        return true;
                    }
                }
            }
            // This will catch a lot of Non-Fatal errors, for example errors related to un allowed operations

            catch (Exception)
            {

            }
            return false;
        }


        /// <summary>
        /// Toggles the subscription. It returns true when the descriptor write succeeds, whichever
        /// direction was taken.
        /// </summary>
        public static async Task<bool> ValueChangedSubscribeToRead()//Subscribe to Read Characteristic
        {
            //We subscribe to the notifications in the characteristic that we are connecting. Currently, the notifications are only subscribed if the characteristic has indication or notification properties.
            GattClientCharacteristicConfigurationDescriptorValue _cccdvalue;

            // Precondition: ReadCharacteristic must not be null. Only UnauthorizedAccessException
            // is caught below; other exceptions reach the caller.
            if (!SubscribedForNotifications)
            {
                _cccdvalue = GattClientCharacteristicConfigurationDescriptorValue.None;//Empty the variable to subscribe for Notification or Indication.

                // Indicate is checked first, so it wins when the characteristic supports both.
                if (ReadCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Indicate))//Verify if this characteristic has the property indication.
                {
                    _cccdvalue = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
                }
                else if (ReadCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))//Verify if this characteristic has the property notification.
                {
                    _cccdvalue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
                }

                try
                {
                    
                    //Subscribe to Notifications
                    GattCommunicationStatus _status = await ReadCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(_cccdvalue);

                    // If the characteristic supports neither property, None is written and a
                    // success still sets the flag to true.
                    if (_status == GattCommunicationStatus.Success)
                    {
                        SubscribedForNotifications = true;
                        return true;
                    }

                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            else//Unsubscribe to Notifications
            {
                try
                {
                    GattCommunicationStatus _status = await ReadCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);

                    if (_status == GattCommunicationStatus.Success)
                    {
                        SubscribedForNotifications = false;
                        return true;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            return false;
        }

    }//end class
}//endnamespace
