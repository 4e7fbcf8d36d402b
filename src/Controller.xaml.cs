/*
 * Drives a Bluetooth LE robot from a WPF window. Left-drags on the joystick area become left and
 * right step-rate frames, color images send a color frame, and three motion images send effect
 * frames. The static BluetoothLEClass state gates every write: with a device but no serial number,
 * the waiting tooltip is shown instead. Jog frames are throttled by a stopwatch that starts when
 * the window loads. A motion click locks the motion buttons and subscribes to notifications, a
 * matching reply frame unlocks them, and closing the window unsubscribes and awaits a pause
 * command.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GarriNor
{
    /// <summary>
    /// Controller.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Controller : Window
    {
        /// <summary>
        /// Measures time since the last accepted jog call. It only runs after Window_Loaded, so
        /// until then every jog call is dropped, because elapsed time stays below 100 ms.
        /// </summary>
        private Stopwatch StopWatch = new Stopwatch();
        /// <summary>
        /// Stays false until the joystick image is first pressed, so OnMouseMove ignores every move
        /// before then. Nothing in this class sets it back to false.
        /// </summary>
        private bool FirstJoy;
        /// <summary>
        /// True while a motion effect is running. It is set just before a motion frame is written
        /// and cleared by ImageMotionUpdateDelegate(0), and the three motion click handlers check
        /// it.
        /// </summary>
        private bool GattReadCharacteristicStart;
        /// <summary>
        /// Set once the notification handler is attached, so the handler is attached at most once.
        /// Controller_Closing reads it to decide whether to detach and send the pause.
        /// </summary>
        private bool RegisteredOnReadCharacteristicValueChanged;
        /// <summary>
        /// True from an accepted speed call until the next accepted stop call, so the first stop
        /// after driving is never throttled away.
        /// </summary>
        private bool JogDriving;

        public Controller()
        {
            InitializeComponent();
            this.Loaded += Window_Loaded; // 창이 로드되면 발생되는 이벤트
            this.Closing += Controller_Closing;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality); // 고품질 렌더링을 위해
        }

        /// <summary>
        /// Runs as async void, so the Closing event returns at the first await and the window does
        /// not wait for the pause command to finish. The handler is detached before that await, so
        /// later notifications no longer call into this window.
        /// </summary>
        private async void Controller_Closing(object? sender, CancelEventArgs e)
        {
            if (RegisteredOnReadCharacteristicValueChanged)
            {
                // 데이터 수신 콜백함수 제거
                BluetoothLEClass.ReadCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;
                await Commands.SetPauseToStepper();
            }
        }

        /// <summary>
        /// The title is the localized caption followed by the device name, and is left unchanged
        /// when no name is known.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (BluetoothLEClass.BluetoothLEDeviceName != null)
                Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Controller_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;

            // Starting the timer here opens the jog throttle: calls come through once 100 ms have
            // passed since load.
            StopWatch.Start();
        }

        /// <summary>
        /// Handles notifications from the read characteristic, which may arrive off the UI thread;
        /// ImageMotionUpdateDelegate marshals itself to the dispatcher. Frames use the same layout
        /// as the frames written here (byte 0 src, byte 3 dst, byte 6 cmd), so at least seven bytes
        /// are needed.
        /// </summary>
        private void OnReadCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            byte[] data = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(data);

            if (data != null)
            {
                var srcId = data[0];      // src
                var dstId = data[3];      // dst
                var cmdId = data[6];      // cmd

                // A frame ends a motion only if it has the same src and dst bytes the motion
                // frames are sent with and cmd 0xf1, 0xf2 or 0xf3. Anything else is ignored.
                if (srcId == 0xa7 && dstId == 0xc0)     // 끝말잇기 프로토콜
                {
                    if (cmdId == 0xf1 || cmdId == 0xf2 || cmdId == 0xf3)
                    {
                        // Index 0 hides the motion icons and clears GattReadCharacteristicStart,
                        // so the motion buttons respond again.
                        ImageMotionUpdateDelegate(0);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a joystick offset into signed left and right rates and writes them as one frame.
        /// With start true, both rates end up between 100 and 1000 in magnitude; with start false,
        /// both are 0 and a stop frame goes out. Example: x = 50, y = 0, r = 50 gives leftSpinRate
        /// ≈ -784 and rightSpinRate ≈ 1508, so left = 784 and right = -1508, which is clamped to
        /// -1000.
        /// </summary>
        private async void CalculateJogSetContinuousStepRate(double x, double y, double r, double theta, bool start)
        {
            // Speed calls and repeated stops are throttled. The first stop after driving always
            // goes out, so the robot stops even when the pointer rests right after the release.
            if (StopWatch.ElapsedMilliseconds < 100 && (start || !JogDriving)) return;

            // An accepted speed call marks driving and an accepted stop clears it, so later stops
            // while the button stays up are throttled again.
            JogDriving = start;
            // The timer restarts at each accepted call, not when the write finishes.
            StopWatch.Reset();
            StopWatch.Start();

            // Any exception in this block, including a failed write, is caught below and dropped,
            // so the mouse handler keeps running.
            try
            {
                int left = 0;
                int right = 0;

                if (start)
                {
                    // The +0.1 terms keep the divisors nonzero at the center and keep the Asin
                    // argument below 1 in magnitude. The second term adds about 45 degrees (π/4
                    // rad), signed roughly by -x for the left rate and by y for the right rate,
                    // and the sum is scaled by 1000.
                    double leftSpinRate = ((Math.Asin(y / (r + 0.1))) + (45.0 * (Math.PI / 180)) * (-x / Math.Abs(x + 0.1))) * 1000 * 1;
                    double rightSpinRate = ((Math.Asin(x / (r + 0.1))) + (45.0 * (Math.PI / 180)) * (y / Math.Abs(y + 0.1))) * 1000 * 1;
                    left = (int)Math.Round(leftSpinRate) * -1;     // y축 방향
                    right = (int)Math.Round(rightSpinRate) * -1;     // x축 방향

                    // A near-vertical drag (x truncated to within ±20, |y| at least 20) drives
                    // both motors equally at -20 per pixel of y. For example, y = 50 (below the
                    // center, since screen y grows downward) gives -1000 on both sides, and y =
                    // -30 gives 600.
                    if (Math.Abs((int)x) <= 20 && Math.Abs((int)y) >= 20)
                    {
                        left = (int)(y * -20);
                        right = left;
                    }

                    // Each rate is clamped to ±1000 here and on the right side below.
                    if (Math.Abs(left) > 1000)
                    {
                        left = (left > 0) ? 1000 : -1000;
                    }

                    if (Math.Abs(right) > 1000)
                    {
                        right = (right > 0) ? 1000 : -1000;
                    }

                    // Any magnitude under 100 is raised to 100 with its sign kept; a rate of
                    // exactly 0 becomes +100, so a speed frame never carries 0.
                    if (Math.Abs(left) < 100)
                    {
                        left = (left < 0) ? -100 : 100;
                    }

                    if (Math.Abs(right) < 100)
                    {
                        right = (right < 0) ? -100 : 100;
                    }
                }
                else
                {
                    left = 0;
                    right = 0;
                }

                // The text stays empty for a stop, which TextBoxUpdateDelegate uses to hide the
                // joystick icon. During a drag both rates are nonzero, so the angle and rates are
                // shown.
                string text = "";

                if (left != 0 && right != 0)
                {
                    // theta is converted to degrees, so the angle reads between -90 and 90.
                    text = string.Format("Tangential {0:####.0}, Left {1:####}, Right {2:####}",
                        theta * 180 / Math.PI, left, right);
                }

                // The display updates before any device check, so the values show even when
                // nothing is connected.
                TextBoxUpdateDelegate(text);

                // Nothing is sent unless a device is known. With a device but no serial number,
                // only the waiting tooltip is shown.
                if (BluetoothLEClass.BluetoothLEDeviceAlive != null)
                {
                    if (BluetoothLEClass.SerialNumber != null)
                    {
                        if (left == 0 && right == 0)    // MeldevikC 평가 프로젝트
                        {
                            // The stop frame is seven bytes, matching its len byte 0x07, with cmd
                            // 0x00 and no rates.
                            await BluetoothLEClass.GattFastWriteCharacteristic(new byte[] {
                                0xA0,   // src
                                0x00,   // tsmSrc
                                0x00,   // tsmDst
                                0xC0,   // dst
                                0x00,   // group
                                0x07,   // len
                                0x00    // cmd
                            });
                        }
                        else
                        {
                            // The speed frame is eleven bytes, matching len 0x0B. Each rate goes
                            // out as a big-endian 16-bit two's-complement value, so -1000 becomes
                            // 0xFC, 0x18 and 784 becomes 0x03, 0x10.
                            await BluetoothLEClass.GattFastWriteCharacteristic(new byte[] {
                                0xA1,   // src
                                0x00,   // tsmSrc
                                0x00,   // tsmDst
                                0xC0,   // dst
                                0x00,   // group
                                0x0B,   // len
                                0x02,   // cmd
                                (byte)(left >> 8),              // 좌측 스텝모터 운전속도 정보, High
                                (byte)(left & 0xff),            // 좌측 스텝모터 운전속도 정보, Low
                                (byte)(right >> 8),             // 우측 스텝모터 운전속도 정보, High
                                (byte)(right & 0xff)            // 우측 스텝모터 운전속도 정보, Low
                            });
                        }
                    }
                    else
                    {
                        text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering"); // SemeCode 없는 경우
                        TextBoxTooltipDelegate(text);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles pointer moves once the joystick has been pressed. With the left button down it
        /// moves the knob and sends speeds; with it up it recenters the knob and sends a stop.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (FirstJoy == false) return;

            // 컨트롤러 영역 계산
            Point controllerPos = e.GetPosition(ControllerGrid);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 드래그 중
                double gridX = 68; // 컨트롤러 영역의 X 시작 좌표
                double gridY = 246; // 컨트롤러 영역의 Y 시작 좌표
                double gridClientX = controllerPos.X - gridX;
                double gridClientY = controllerPos.Y - gridY;

                // 이동할 영역의 원 반지름 (드래그 가능 반지름)
                double maxRadius = 75;

                // 드래그할 영역의 원 중심점
                double centerX = 110 - gridX + 25;
                double centerY = 290 - gridY + 25;

                // The grid offsets cancel out: the center is at (135, 315) in ControllerGrid
                // coordinates, since deltaX = X - 68 - 67 and deltaY = Y - 246 - 69.
                double deltaX = gridClientX - centerX;
                double deltaY = gridClientY - centerY;

                double r = Math.Sqrt(deltaX * deltaX + deltaY * deltaY); // 저장할 데이터, 현재 마우스 좌표 (centerX, centerY)에서 떨어진 거리
                // At r = 0 this divides 0 by 0 and theta is NaN. In that case the knob takes the
                // raw deltas and only the displayed angle uses theta.
                double theta = Math.Asin(deltaY / r); // 저장할 데이터, 마우스가 원점에서 기울어진 각도, 오차범위내에서 sin값이 동일해지는 지점 -90degree ~ 90degree, 단위 -0.5pi~+0.5pi

                if (r < maxRadius)
                {
                    // 이동할 영역 (드래그 가능 영역) 안에 있는 경우 (원의 x, y 중심점부터 이동한 거리보다 drag 반지름이 짧은 경우)
                    mouseTransform.X = deltaX;
                    mouseTransform.Y = deltaY;
                }
                else
                {
                    // 이동할 영역 바깥에 있는 경우 (원의 x, y 중심점부터 이동한 거리보다 drag 반지름이 긴 경우)
                    double projectedX = Math.Cos(theta) * maxRadius;
                    double projectedY = Math.Sin(theta) * maxRadius;
                    mouseTransform.X = (deltaX < 0) ? Math.Abs(projectedX) * -1 : Math.Abs(projectedX);
                    mouseTransform.Y = (deltaY < 0) ? Math.Abs(projectedY) * -1 : Math.Abs(projectedY);
                }

                // The raw deltas and r go to the rate calculation, not the clamped knob position,
                // so dragging past the rim still raises the rates until they reach the 1000 clamp.
                CalculateJogSetContinuousStepRate(deltaX, deltaY, r, theta, true);
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                // 드래그 완료
                mouseTransform.X = 0;
                mouseTransform.Y = 0;

                // This runs on every move with the button up. The first stop frame after driving
                // goes out at once, then at most one every 100 ms while the pointer moves over the
                // grid.
                CalculateJogSetContinuousStepRate(0, 0, 0, 0, false);
            }
        }

        private delegate void TextBoxUpdateCallDelegate(string text);
        /// <summary>
        /// Sets the joystick value text on the dispatcher thread; called from another thread, it
        /// re-invokes itself there synchronously. Nonempty text shows the joystick icon, empty text
        /// hides it, and the waiting tooltip is hidden once a serial number is known.
        /// </summary>
        private void TextBoxUpdateDelegate(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                TextBoxUpdateCallDelegate delegateInstance = new TextBoxUpdateCallDelegate(TextBoxUpdateDelegate);
                Dispatcher.Invoke(delegateInstance, text);
            }
            else
            {
                if (Image_ControllerJoystickIcon.Visibility == Visibility.Hidden && text != "")
                {
                    Image_ControllerJoystickIcon.Visibility = Visibility.Visible;
                }

                if (Image_ControllerJoystickIcon.Visibility == Visibility.Visible && text == "")
                {
                    Image_ControllerJoystickIcon.Visibility = Visibility.Hidden;
                }

                TextBox_ControllerValues.Clear();
                TextBox_ControllerValues.AppendText(text);

                if (Stack_ControllerTooltip.Visibility == Visibility.Visible)
                {
                    if (BluetoothLEClass.SerialNumber != null)
                    {
                        Stack_ControllerTooltip.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        private delegate void TextBoxTooltipCallDelegate(string text);
        /// <summary>
        /// Shows the given tooltip text, then hides the tooltip again at once if a serial number is
        /// already known. The tooltip therefore stays visible only while registration is pending.
        /// </summary>
        private void TextBoxTooltipDelegate(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                TextBoxTooltipCallDelegate delegateInstance = new TextBoxTooltipCallDelegate(TextBoxTooltipDelegate);
                Dispatcher.Invoke(delegateInstance, text);
            }
            else
            {
                TextBox_ControllerTooltip.Clear();
                TextBox_ControllerTooltip.AppendText(text);

                Stack_ControllerTooltip.Visibility = Visibility.Visible;

                if (Stack_ControllerTooltip.Visibility == Visibility.Visible)
                {
                    if (BluetoothLEClass.SerialNumber != null)
                    {
                        Stack_ControllerTooltip.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        private delegate void ImageColorUpdateCallDelegate(byte index);
        /// <summary>
        /// Lights one color image and sends the color frame. When called through Dispatcher.Invoke
        /// from another thread, the invoke returns at the first await, not when the write
        /// completes.
        /// </summary>
        private async void ImageColorUpdateDelegate(byte index)
        {
            if (!Dispatcher.CheckAccess())
            {
                ImageColorUpdateCallDelegate delegateInstance = new ImageColorUpdateCallDelegate(ImageColorUpdateDelegate);
                Dispatcher.Invoke(delegateInstance, index);
            }
            else
            {
                // All ten images are dimmed first. Indexes 0 to 7, 14 and 15 each light one image;
                // any other index leaves all of them dimmed but is still sent.
                Image_ControllerRed.Opacity = 0.0;
                Image_ControllerGreen.Opacity = 0.0;
                Image_ControllerCyan.Opacity = 0.0;
                Image_ControllerBlue.Opacity = 0.0;
                Image_ControllerMagenta.Opacity = 0.0;
                Image_ControllerYellow.Opacity = 0.0;
                Image_ControllerViolet.Opacity = 0.0;
                Image_ControllerOrange.Opacity = 0.0;
                Image_ControllerWhite.Opacity = 0.0;
                Image_ControllerBlack.Opacity = 0.0;

                switch (index)
                {
                    case 0:
                        Image_ControllerRed.Opacity = 1.0;
                        break;
                    case 1:
                        Image_ControllerGreen.Opacity = 1.0;
                        break;
                    case 2:
                        Image_ControllerCyan.Opacity = 1.0;
                        break;
                    case 3:
                        Image_ControllerBlue.Opacity = 1.0;
                        break;
                    case 4:
                        Image_ControllerMagenta.Opacity = 1.0;
                        break;
                    case 5:
                        Image_ControllerYellow.Opacity = 1.0;
                        break;
                    case 6:
                        Image_ControllerViolet.Opacity = 1.0;
                        break;
                    case 7:
                        Image_ControllerOrange.Opacity = 1.0;
                        break;
                    case 14:
                        Image_ControllerWhite.Opacity = 1.0;
                        break;
                    case 15:
                        Image_ControllerBlack.Opacity = 1.0;
                        break;
                }

                // Same gating as the jog frame: with no device nothing is sent, and with a device
                // but no serial number only the tooltip is shown.
                if (BluetoothLEClass.BluetoothLEDeviceAlive != null)
                {
                    if (BluetoothLEClass.SerialNumber != null)
                    {
                        // Eleven bytes, matching len 0x0B. The src 0xC1 and dst 0xC2 differ from
                        // the jog frames, and the index goes out as the color byte, followed by
                        // the fixed 0x50 and 0xFF.
                        await BluetoothLEClass.GattFastWriteCharacteristic(new byte[] {
                            0xC1,   // src
                            0x00,   // tsmSrc
                            0x00,   // tsmDst
                            0xC2,   // dst
                            0x00,   // group
                            0x0B,   // len 
                            0x02,   // cmd
                            0x00,   // rcode
                            index,  // color
                            0x50,   // brightness
                            0xFF    // shuffle
                        });
                    }
                    else
                    {
                        string text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering"); // SemeCode 없는 경우
                        TextBoxTooltipDelegate(text);
                    }
                }
            }
        }

        private delegate void ImageMotionUpdateCallDelegate(byte index);
        /// <summary>
        /// Starts a motion effect for index 193, 194 or 195, or ends one for index 0; any other
        /// index only attaches the handler. Without a serial number only the tooltip is shown and
        /// GattReadCharacteristicStart stays false, so clicks still go through.
        /// </summary>
        private async void ImageMotionUpdateDelegate(byte index)
        {
            if (!Dispatcher.CheckAccess())
            {
                ImageMotionUpdateCallDelegate delegateInstance = new ImageMotionUpdateCallDelegate(ImageMotionUpdateDelegate);
                Dispatcher.Invoke(delegateInstance, index);
            }
            else
            {
                if (BluetoothLEClass.BluetoothLEDeviceAlive != null)
                {
                    if (BluetoothLEClass.SerialNumber != null)
                    {
                        // Attaching here, before the first motion write, lets the reply to that
                        // write be received; later calls skip this step.
                        if (RegisteredOnReadCharacteristicValueChanged == false)
                        {
                            RegisteredOnReadCharacteristicValueChanged = true;
                            BluetoothLEClass.ReadCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                        }

                        if (index == 193 || index == 194 || index == 195)
                        {
                            // Set before the write is awaited, so a second click meanwhile is
                            // ignored. From here the motion buttons are ignored until a reply
                            // resets it.
                            GattReadCharacteristicStart = true;

                            if (index == 193)   // 하트비트
                            {
                                Image_ControllerHeartbeat.Opacity = 1.0;

                                // The three times go out big-endian as two bytes each (200 → 0x00,
                                // 0xC8; 1000 → 0x03, 0xE8; 4000 → 0x0F, 0xA0), making 13 bytes to
                                // match len 0x0D.
                                int onTime = 200;
                                int periodTime = 1000;
                                int durationTime = 4000;

                                await BluetoothLEClass.GattFastWriteCharacteristic(new byte[] {
                                    0xA7,   // src
                                    0x00,   // tsmSrc
                                    0x00,   // tsmDst
                                    0xC0,   // dst
                                    0x00,   // group
                                    0x0D,   // len 
                                    0xC1,   // cmd 191+2 = 193
                                    (byte)(onTime >> 8),
                                    (byte)(onTime & 0xff),
                                    (byte)(periodTime >> 8),
                                    (byte)(periodTime & 0xff),
                                    (byte)(durationTime >> 8),
                                    (byte)(durationTime & 0xff)
                                });
                            }
                            else if (index == 194)    // 킥보드, 버기
                            {
                                // Speed 800 goes out as 0x03, 0x20, followed by pulse and ratio as
                                // single bytes; the 11 bytes match len 0x0B.
                                int speed = 800;
                                byte pulse = 8;
                                byte ratio = 4;

                                Image_ControllerBike.Opacity = 1.0;

                                await BluetoothLEClass.GattFastWriteCharacteristic(new byte[] {
                                    0xA7,   // src
                                    0x00,   // tsmSrc
                                    0x00,   // tsmDst
                                    0xC0,   // dst
                                    0x00,   // group
                                    0x0B,   // len                            
                                    index,  // cmd
                                    (byte)(speed >> 8),
                                    (byte)(speed & 0xff),
                                    pulse,
                                    ratio
                                });
                            }
                            else if (index == 195)      // 로켓
                            {
                                // swi is a byte, so its high byte is always 0x00 and it goes out
                                // as 0x00, 0x01; downTime 1000 goes out as 0x03, 0xE8. The 14
                                // bytes in all match len 0x0E.
                                byte swi = 1;
                                int downTime = 1000;
                                byte onBrightness = 2;
                                byte periodTime = 2;
                                byte ratio = 5;

                                Image_ControllerRocket.Opacity = 1.0;

                                await BluetoothLEClass.GattFastWriteCharacteristic(new byte[] {
                                    0xA7,   // src
                                    0x00,   // tsmSrc
                                    0x00,   // tsmDst
                                    0xC0,   // dst
                                    0x00,   // group
                                    0x0E,   // len                            
                                    index,  // cmd
                                    (byte)(swi >> 8),
                                    (byte)(swi & 0xff),
                                    (byte)(downTime >> 8),
                                    (byte)(downTime & 0xff),
                                    onBrightness,
                                    periodTime,
                                    ratio   // pixelRatio
                            });
                            }
                        }
                        else if (index == 0)
                        {
                            // All three icons are dimmed whichever effect ran, since the reply
                            // handler passes 0 for each of its three cmd values.
                            Image_ControllerHeartbeat.Opacity = 0.0;
                            Image_ControllerBike.Opacity = 0.0;
                            Image_ControllerRocket.Opacity = 0.0;
                            GattReadCharacteristicStart = false;
                        }
                    }
                    else
                    {
                        string text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering"); // SemeCode 없는 경우
                        TextBoxTooltipDelegate(text);
                    }
                }
            }
        }

        /// <summary>
        /// The only place FirstJoy becomes true; pressing the joystick image once enables
        /// OnMouseMove for the window's lifetime.
        /// </summary>
        private void Image_ControllerJoy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FirstJoy = true;
        }

        /// <summary>
        /// Each color image passes its own index (red 0 through orange 7, white 14, black 15), and
        /// that index is also the color byte sent.
        /// </summary>
        private void Image_ControllerRed_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(0);
        }

        private void Image_ControllerGreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(1);
        }

        private void Image_ControllerCyan_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(2);
        }

        private void Image_ControllerBlue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(3);
        }

        private void Image_ControllerMagenta_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(4);
        }

        private void Image_ControllerYellow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(5);
        }

        private void Image_ControllerViolet_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(6);
        }

        private void Image_ControllerOrange_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(7);
        }

        private void Image_ControllerWhite_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(14);
        }

        private void Image_ControllerBlack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageColorUpdateDelegate(15);
        }

        /// <summary>
        /// Clicks are dropped while an effect is running. Each motion image passes the cmd byte it
        /// sends: 193 = 0xC1, 194 = 0xC2, 195 = 0xC3.
        /// </summary>
        private void Image_ControllerHeartbeat_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (GattReadCharacteristicStart == false)
            {
                ImageMotionUpdateDelegate(193);
            }
        }

        private void Image_ControllerBike_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (GattReadCharacteristicStart == false)
            {
                ImageMotionUpdateDelegate(194);
            }
        }

        private void Image_ControllerRocket_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (GattReadCharacteristicStart == false)
            {
                ImageMotionUpdateDelegate(195);
            }
        }
    }
}
