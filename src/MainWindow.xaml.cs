/*
 * Runs the home screen. It loads the English strings that every other window reads, polls the
 * shared Bluetooth state every half second to show a connected or disconnected icon, and opens a
 * feature window for each icon click. While a feature window is open the home window is hidden.
 * When that window closes, the home window reappears and takes the device name the child may have
 * set into its title. Closing the home window is held back until a reboot command is sent and the
 * Bluetooth device is disposed, and then the whole process exits.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace GarriNor {
    public partial class MainWindow : Window {
        /// <summary>
        /// Drives OnMainEvent every 0.5 s from Window_Loaded until MainWindow_Closing stops it.
        /// </summary>
        DispatcherTimer DispatcherThreadMainEvent = new DispatcherTimer();

        private bool KeepAlive { get; set; } = true;
        /// <summary>
        /// Tracks the icon currently shown so the image is replaced only when the connection state
        /// actually flips.
        /// </summary>
        private bool BluetoothLEIconAlive = false;

        public MainWindow() {
            InitializeComponent();

            Closing += MainWindow_Closing;
            Loaded += Window_Loaded;

            // High-quality scaling keeps the home icons smooth when they are resized.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        private async void MainWindow_Closing(object sender, CancelEventArgs e) {
            // The window stays open while the reboot command is awaited with the device still
            // held, and the device is disposed only after that, notifications off first; both are
            // awaited. Environment.Exit then ends the process, so this and any other open window
            // close with it.
            e.Cancel = true;
            // e.Cancel has to be set before this first await, because WPF reads the event
            // arguments as soon as the handler yields, and a Cancel set after that point would be
            // ignored.
            await Commands.SetReboot();

            // Stopping the timer before disposal keeps ticks from polling BluetoothLEClass while
            // it is being torn down.
            DispatcherThreadMainEvent.Stop();
            await this.ClearBluetoothLEDeviceAsync();
            Environment.Exit(Environment.ExitCode);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // This has to run before any child window opens, since their titles and button labels
            // are read from XmlLanguageDocument. The path is relative to the application folder,
            // and XDocument.Load throws if the file cannot be read.
            XMLDocument.XmlLanguageDocument = XDocument.Load(Constants.ApplicationPath + "/Xml/language-en.xml");
            // Starts with the disconnected icon; the timer switches it once a device and serial
            // number are both present.
            Image_HomeBluetoothIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.HomeBluetoothIcon));

            DispatcherThreadMainEvent.Tick += OnMainEvent;
            DispatcherThreadMainEvent.Interval = TimeSpan.FromSeconds(0.5);
            DispatcherThreadMainEvent.Start();
        }

        private void OnMainEvent(object sender, EventArgs e) {
            if(Dispatcher.CheckAccess()) {
                // Same edge rule as the line-tracing window: both values set means connected, and
                // both cleared means disconnected.
                if(BluetoothLEIconAlive == false &&
                        BluetoothLEClass.BluetoothLEDeviceAlive != null && BluetoothLEClass.SerialNumber != null) {
                    BluetoothLEIconAlive = true;
                    Image_HomeBluetoothIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.HomeBluetoothConnectedIcon));
                }
                else if(BluetoothLEIconAlive == true && BluetoothLEClass.BluetoothLEDeviceAlive == null && BluetoothLEClass.SerialNumber == null) {
                    BluetoothLEIconAlive = false;
                    Image_HomeBluetoothIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.HomeBluetoothIcon));
                }
            }
        }

        /// <summary>
        /// Awaited by MainWindow_Closing so that disposal finishes before Environment.Exit.
        /// </summary>
        private async Task ClearBluetoothLEDeviceAsync() {
            await BluetoothLEClass.Dispose();
        }

        private void Image_HomeBluetoothIcon_MouseDown(object sender, MouseButtonEventArgs e) {
            // The Connect window is modeless, so Show returns at once and the Closed handler below
            // is attached before it can fire.
            Connect connect = new Connect();
            connect.Show();

            connect.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                // Connect is where a device name can first appear, so the title is refreshed
                // whenever a child window closes.
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            // Hidden only after the child is shown, so one window is always on screen.
            this.Visibility = Visibility.Hidden;
        }

        private void Image_HomeLanguageIcon_MouseDown(object sender, MouseButtonEventArgs e) {
            
        }

        private void Image_HomeShareIcon_MouseDown(object sender, MouseButtonEventArgs e) {
            string CommandText = "https://www.robotmaker.example";
            // The command runs through cmd's start so the shell opens it with the default handler;
            // CreateNoWindow keeps the console from appearing.
            Process.Start(new ProcessStartInfo("cmd", "/c start " + CommandText) { CreateNoWindow = true });
        }

        private void Image_HomeCardCoding_MouseDown(object sender, MouseButtonEventArgs e) {
            // Same show, hide and restore pattern as the Connect window.
            CardCoding cardCoding = new CardCoding();
            cardCoding.Show();

            cardCoding.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            this.Visibility = Visibility.Hidden;
        }

        private void Image_HomeController_MouseDown(object sender, MouseButtonEventArgs e) {
            // Same show, hide and restore pattern.
            Controller controller = new Controller();
            controller.Show();

            controller.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            this.Visibility = Visibility.Hidden;
        }

        private void Image_HomeLineTracing_MouseDown(object sender, MouseButtonEventArgs e) {
            // Opens the line-tracing window, which polls and drives the device itself while this
            // window stays hidden.
            LineTracing lineTracing = new LineTracing();
            lineTracing.Show();

            lineTracing.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            this.Visibility = Visibility.Hidden;
        }

        private void Image_HomeMusicCoding_MouseDown(object sender, MouseButtonEventArgs e) {
            // Same show, hide and restore pattern.
            MusicCoding musicCoding = new MusicCoding();
            musicCoding.Show();

            musicCoding.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            this.Visibility = Visibility.Hidden;
        }

        private void Image_HomeDrawing_MouseDown(object sender, MouseButtonEventArgs e) {
            // Same show, hide and restore pattern.
            Drawing drawing = new Drawing();
            drawing.Show();

            drawing.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            this.Visibility = Visibility.Hidden;
        }

        private void Image_HomeButtonCoding_MouseDown(object sender, MouseButtonEventArgs e) {
            // Same show, hide and restore pattern; the title refresh repeats for every child
            // window.
            ButtonCoding buttonCoding = new ButtonCoding();
            buttonCoding.Show();

            buttonCoding.Closed += (object? d, EventArgs v) => {
                this.Visibility = Visibility.Visible;
                if(BluetoothLEClass.BluetoothLEDeviceName != null) {
                    this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Main_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
                }
            };
            this.Visibility = Visibility.Hidden;
        }
    }
}
