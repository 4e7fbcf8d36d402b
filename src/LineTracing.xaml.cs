/*
 * Switches the connected device's line-tracing mode on and off over Bluetooth LE and keeps this
 * window in step with the shared connection state held in BluetoothLEClass. A half-second
 * DispatcherTimer polls that state and swaps the connection icon. The play button's background
 * colour doubles as the mode state, and a click reads it back to choose between SetLineTracing(1)
 * and SetLineTracing(0). The read characteristic's notifications are subscribed on the first start
 * click and can reset the button, and closing detaches them and sends a pause. UI updates go
 * through two helpers that re-enter themselves on the dispatcher thread when called from
 * elsewhere.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace GarriNor {
    public partial class LineTracing : Window {
        /// <summary>
        /// Started in Window_Loaded and stopped in LineTracing_Closing; each tick runs
        /// OnLineTracingEvent on the UI thread.
        /// </summary>
        DispatcherTimer DispatcherThreadLineTracingEvent = new DispatcherTimer();

        private bool KeepAlive { get; set; } = true;
        /// <summary>
        /// Remembers which icon is shown, so the timer changes the image only on a connect or
        /// disconnect edge rather than on every tick.
        /// </summary>
        private bool BluetoothLEIconAlive = false;
        /// <summary>
        /// Keeps ValueChanged attached at most once however often Play is clicked, and tells
        /// Closing whether there is a handler to detach and a pause to send.
        /// </summary>
        private bool RegisteredOnReadCharacteristicValueChanged = false;
        private bool DispatcherThreadLineTracingEventTick = false;

        /// <summary>
        /// Delegate signatures matching the two helpers, so each helper can pass itself to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void ButtonContentUpdateCallDelegate(
                string text, Color color, System.Windows.Visibility v1, System.Windows.Visibility v2);
        private delegate void TextBoxTooltipCallDelegate(
                string text);

        public LineTracing() {
            InitializeComponent();

            Loaded += Window_Loaded;
            Closing += LineTracing_Closing;

            // High-quality scaling keeps the icon bitmaps smooth when the window resizes them.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Replaces the shared MusicData with an array of 200 null rows each time this window
            // loads.
            XMLDocument.MusicData = new ushort[200][];

            if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "LineTracingEvent_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
            }
            // Starts grey, so a click does nothing until the timer sees a device with a serial
            // number and turns the button DeepSkyBlue.
            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);

            DispatcherThreadLineTracingEvent.Tick += OnLineTracingEvent;
            DispatcherThreadLineTracingEvent.Interval = TimeSpan.FromSeconds(0.5);
            DispatcherThreadLineTracingEvent.Start();
        }

        private async void LineTracing_Closing(object sender, CancelEventArgs e) {
            KeepAlive = false;
            DispatcherThreadLineTracingEvent.Stop();

            // Only when Play has subscribed: the handler is removed so this closed window stops
            // receiving notifications, and then the pause command is awaited.
            if(RegisteredOnReadCharacteristicValueChanged == true) {
                BluetoothLEClass.ReadCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;
                await Commands.SetPauseToStepper();
            }
        }

        private void OnLineTracingEvent(object sender, EventArgs e) {
            if(Dispatcher.CheckAccess()) {
                if(DispatcherThreadLineTracingEventTick == false) {
                    DispatcherThreadLineTracingEventTick = true;
                }
                else {
                    DispatcherThreadLineTracingEventTick = false;
                }

                if(Dispatcher.CheckAccess()) {
                    // Connected needs both BluetoothLEDeviceAlive and SerialNumber set, and
                    // disconnected needs both cleared, so a half-set state leaves the icon and
                    // button as they are. On connect the button also turns blue, which enables
                    // Play.
                    if(BluetoothLEIconAlive == false &&
                            BluetoothLEClass.BluetoothLEDeviceAlive != null && BluetoothLEClass.SerialNumber != null) {
                        BluetoothLEIconAlive = true;
                        Image_HomeBluetoothIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.HomeBluetoothConnectedIcon));
                        ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                    }
                    else if(BluetoothLEIconAlive == true && BluetoothLEClass.BluetoothLEDeviceAlive == null && BluetoothLEClass.SerialNumber == null) {
                        // Only the icon is restored here; the button keeps whatever colour it had.
                        BluetoothLEIconAlive = false;
                        Image_HomeBluetoothIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.HomeBluetoothIcon));
                    }
                }
            }
        }

        private void OnReadCharacteristicValueChanged(
                Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs args) {
            // Index 1 of the decoded buffer holds the code that is checked. When it equals
            // CARD_STOP the button returns to blue Play, so the next click starts tracing again.
            // This may run off the UI thread, which is why the update goes through the marshalling
            // helper.
            ushort[] usArray = Commands.ReadBuffer(args);
            if(usArray[1] == Constants.CARD_STOP) {
                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
            }
        }

        /// <summary>
        /// Shows or hides the tooltip panel. A null text while it is hidden does nothing. While it
        /// is visible, a known serial number or a null text hides it. Otherwise the box is cleared,
        /// filled with the text and shown, so clicking Play again before registration refreshes the
        /// same message.
        /// </summary>
        private void TextBoxTooltipDelegate(string text) {
            if(!Dispatcher.CheckAccess()) {
                TextBoxTooltipCallDelegate Delegate = new TextBoxTooltipCallDelegate(TextBoxTooltipDelegate);
                this.Dispatcher.Invoke(Delegate, new object[] { text });
            }
            else {
                if(Stack_LineTracingTooltip.Visibility == Visibility.Hidden && text == null) {
                    return;
                }
                else if(Stack_LineTracingTooltip.Visibility == Visibility.Visible) {
                    if(BluetoothLEClass.SerialNumber != null || text == null) {
                        Stack_LineTracingTooltip.Visibility = Visibility.Hidden;
                        return;
                    }
                }

                TextBox_LineTracingTooltip.Clear();
                TextBox_LineTracingTooltip.AppendText(text);
                Stack_LineTracingTooltip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the play button's label, the play and stop images and the background. Off the UI
        /// thread it calls itself synchronously through Dispatcher.Invoke with the same arguments.
        /// </summary>
        private void ButtonContentUpdateDelegate(string text, Color color, Visibility v1, Visibility v2) {
            if(!Dispatcher.CheckAccess()) {
                ButtonContentUpdateCallDelegate Delegate = new ButtonContentUpdateCallDelegate(ButtonContentUpdateDelegate);
                this.Dispatcher.Invoke(Delegate, new object[] { text, color, v1, v2 });
            }
            else {
                Button_LineTracingPlay.Content = text;
                Image_LineTracingPlay.Visibility = v1;
                Image_LineTracingStop.Visibility = v2;

                // A request for DeepSkyBlue with no live device is downgraded to DarkGray. For
                // example, the reset from a CARD_STOP notification after the device has gone
                // leaves the button inert instead of clickable.
                if(color == Colors.DeepSkyBlue && BluetoothLEClass.BluetoothLEDeviceAlive == null) {
                    color = Colors.DarkGray;
                }

                Button_LineTracingPlay.Background = new SolidColorBrush(color) { Opacity = 1.0 };
            }
        }

        private async void Button_LineTracingPlay_Click(object sender, RoutedEventArgs e) {
            // The colour is the state: DeepSkyBlue means ready to start, BlueViolet means running,
            // and any other colour, such as DarkGray, makes the click do nothing.
            SolidColorBrush solidColorBrush = (SolidColorBrush)Button_LineTracingPlay.Background;

            if(solidColorBrush.Color == Brushes.DeepSkyBlue.Color) {
                // Without a serial number the device is not yet registered, so a wait message is
                // shown instead of a command being sent.
                if(BluetoothLEClass.SerialNumber != null) {
                    if(RegisteredOnReadCharacteristicValueChanged == false) {
                        RegisteredOnReadCharacteristicValueChanged = true;
                        BluetoothLEClass.ReadCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                    }

                    // The button moves to BlueViolet Stop only if the command reports success; on
                    // false it stays blue so the user can try again.
                    if(await Commands.SetLineTracing(1)) {
                        ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Stop"), Colors.BlueViolet, Visibility.Hidden, Visibility.Visible);
                    }
                }
                else {
                    string text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering");
                    TextBoxTooltipDelegate(text);
                }
            }
            else if(solidColorBrush.Color == Brushes.BlueViolet.Color) {
                // Back to blue Play only when the stop command succeeds; otherwise the button
                // stays BlueViolet and a later click retries the stop.
                if(await Commands.SetLineTracing(0)) {
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                }
            }
        }
    }
}
