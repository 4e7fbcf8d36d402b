/*
 * Runs a window where the user builds a sequence of cards with direction buttons, edits it
 * (insert, delete, clear), saves or opens it as XML, exports it to Python, and plays or pauses it
 * on a Bluetooth LE device. The list box holds the cards followed by an AddCard placeholder, which
 * an insert moves inside the list. The shared XMLDocument.ButtonCodingData rows mirror the real
 * cards index for index, and ButtonCodingDataCount holds their number, so each edit changes list
 * and rows together. The Play button's background color doubles as the run state that the click
 * handler reads, and UI updates from other threads go through Dispatcher.Invoke.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static GarriNor.XMLDocument;

namespace GarriNor
{
    /// <summary>
    /// ButtonCoding.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ButtonCoding : Window
    {
        /// <summary>
        /// Starts true and is set to false when the window starts closing.
        /// </summary>
        private bool KeepAlive { get; set; } = true;

        /// <summary>
        /// True once Play has subscribed OnReadCharacteristicValueChanged to the device's read
        /// characteristic; it prevents a second subscription and tells Closing whether to
        /// unsubscribe and pause the stepper.
        /// </summary>
        private bool RegisteredOnReadCharacteristicValueChanged = false;
        /// <summary>
        /// Timestamp in yyyy-MM-dd HH:mm:ss form, set when the first card is appended or a file is
        /// opened and cleared by Clear All; it is passed to the XML save, so it may be null there.
        /// </summary>
        private string? CodingStartTime = null;
        /// <summary>
        /// File name, without directory, of the last successfully opened program; it is saved
        /// alongside the new path and stays null until a file is opened.
        /// </summary>
        private string? ReadFileName = null;

        /// <summary>
        /// -1 when no insert is pending; otherwise the list index the AddCard placeholder was moved
        /// to, which is at least 1 because it is the selected index plus one. Clear All, Open,
        /// Delete and selection handling all check it.
        /// </summary>
        private int ButtonCodingDataInsertAtIndex = -1;
        /// <summary>
        /// Signatures matching the two UI-update methods, so each can re-invoke itself through
        /// Dispatcher.Invoke when called off the UI thread.
        /// </summary>
        private delegate void ButtonContentUpdateCallDelegate(string text, Color color, Visibility v1, Visibility v2);
        private delegate void TextBoxTooltipCallDelegate(string text);

        // Ticker
        private DispatcherTimer DispatcherThreadButtonCodingEvent = new DispatcherTimer();     // 개체 만들기
        /// <summary>
        /// Flipped on each timer tick, so with the 0.5 s interval it changes value every half
        /// second.
        /// </summary>
        private bool DispatcherThreadButtonCodingEventTick = false;

        /// <summary>
        /// Only hooks Loaded and Closing here; the data rows, timer and first AddCard are set up in
        /// Window_Loaded.
        /// </summary>
        public ButtonCoding()
        {
            InitializeComponent();

            // Loaded 이벤트 핸들러
            this.Loaded += Window_Loaded;
            // Closing 이벤트 핸들러
            this.Closing += ButtonCoding_Closing;

            // 비트맵이 확대/축소될 때 픽셀 덧칠의 품질을 설정합니다.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        /// <summary>
        /// Resets shared state for a new session: the list gets its only item, the AddCard, and
        /// ButtonCodingData becomes 200 empty rows, the capacity the add and insert limits compare
        /// against. Play starts DarkGray, a color the click handler ignores, until a card is added.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Add AddCard
            this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

            XMLDocument.ButtonCodingData = new ushort[200][];
            XMLDocument.ButtonCodingDataCount = 0;

            if (BluetoothLEClass.BluetoothLEDeviceName != null)
            {
                // The device name is appended to the localized title only when one is known.
                this.Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ButtonCoding_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
            }

            // Create Play Button
            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
            this.Image_ButtonCodingPython.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.ButtonCodingPython));

            this.DispatcherThreadButtonCodingEvent.Tick += OnButtonCodingEvent;       // Tick 이벤트 핸들러 작성
            this.DispatcherThreadButtonCodingEvent.Interval = TimeSpan.FromSeconds(0.5); // 시간 간격 지정 500 msec
            this.DispatcherThreadButtonCodingEvent.Start();    // 타이머 시작
        }

        /// <summary>
        /// Stops the ticker and, only if Play subscribed to notifications, unsubscribes and sends a
        /// pause to the stepper. Being async void, the handler returns at the await, so closing
        /// does not wait for that command.
        /// </summary>
        private async void ButtonCoding_Closing(object? sender, CancelEventArgs e)
        {
            this.KeepAlive = false;

            // Stop Ticker
            this.DispatcherThreadButtonCodingEvent.Stop();

            if (RegisteredOnReadCharacteristicValueChanged == true)
            {
                BluetoothLEClass.ReadCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;
                await Commands.SetPauseToStepper();
            }
        }

        private void OnButtonCodingEvent(object? sender, EventArgs e)
        {
            // DispatcherTimer raises Tick on the dispatcher thread, so this check passes for timer
            // ticks.
            if (this.Dispatcher.CheckAccess() == true)
            {
                if (this.DispatcherThreadButtonCodingEventTick == false)
                {
                    this.DispatcherThreadButtonCodingEventTick = true;
                }
                else
                {
                    this.DispatcherThreadButtonCodingEventTick = false;
                }
            }
        }

        /// <summary>
        /// Raised for each notification after Play subscribes. When the second value of the decoded
        /// buffer equals CARD_STOP, the button returns to the DeepSkyBlue Play state so it can be
        /// started again; ButtonContentUpdateDelegate marshals this to the UI thread if the event
        /// arrives on another one.
        /// </summary>
        private void OnReadCharacteristicValueChanged(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs args)
        {
            ushort[] receivedBuffer = Commands.ReadBuffer(args);

            if (receivedBuffer[1] == Constants.CARD_STOP)
            {
                // Create Play Button
                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
            }
        }

        /// <summary>
        /// Shows or hides the tooltip panel; null text is the hide request sent after every toolbar
        /// action. On the UI thread: hidden with null does nothing; visible with null text or a
        /// known SerialNumber hides the panel and returns; otherwise the text replaces the box
        /// contents and the panel is shown. So once a serial number is known, a visible tooltip is
        /// hidden rather than replaced.
        /// </summary>
        private void TextBoxTooltipDelegate(string text)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                TextBoxTooltipCallDelegate textBoxTooltipCallDelegate = new TextBoxTooltipCallDelegate(TextBoxTooltipDelegate);
                // Invoke is synchronous, so the caller continues only after the UI thread has run
                // the update.
                this.Dispatcher.Invoke(textBoxTooltipCallDelegate, new object[] { text });
            }
            else
            {
                // Input text valid check
                if (this.Stack_ButtonCodingTooltip.Visibility == Visibility.Hidden && text == null) return;

                // StackPanel display confirmation check
                if (this.Stack_ButtonCodingTooltip.Visibility == Visibility.Visible)
                {
                    if (BluetoothLEClass.SerialNumber != null || text == null)
                    {
                        this.Stack_ButtonCodingTooltip.Visibility = Visibility.Hidden;
                        return;
                    }
                }

                this.TextBox_ButtonCodingTooltip.Clear();
                this.TextBox_ButtonCodingTooltip.AppendText(text);

                this.Stack_ButtonCodingTooltip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the Play button's text, the visibility of the play and stop images (v1, v2) and its
        /// background. That color is the state Button_ButtonCodingPlay_Click reads: DeepSkyBlue is
        /// ready to play, BlueViolet is running, and anything else makes a click do nothing.
        /// </summary>
        private void ButtonContentUpdateDelegate(string text, Color color, Visibility v1, Visibility v2)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                ButtonContentUpdateCallDelegate buttonContentUpdateCallDelegate = new ButtonContentUpdateCallDelegate(ButtonContentUpdateDelegate);
                this.Dispatcher.Invoke(buttonContentUpdateCallDelegate, new object[] { text, color, v1, v2 });
            }
            else
            {
                this.Button_ButtonCodingPlay.Content = text;
                this.Image_ButtonCodingPlay.Visibility = v1;
                this.Image_ButtonCodingStop.Visibility = v2;
                // A ready request is downgraded to DarkGray while BluetoothLEDeviceAlive is null,
                // so a click does nothing until the device is alive.
                if (color == Colors.DeepSkyBlue)
                {
                    if (BluetoothLEClass.BluetoothLEDeviceAlive == null)
                    {
                        color = Colors.DarkGray;
                    }
                }

                // The click handler casts Background to SolidColorBrush, so this must stay a solid
                // brush.
                this.Button_ButtonCodingPlay.Background = new SolidColorBrush(color) { Opacity = 1.0 };
            }
        }

        /// <summary>
        /// Returns early when nothing is selected, which includes every time code resets
        /// SelectedIndex to -1, and while an insert is pending. Otherwise it looks up the OID code
        /// of the selected item and calls GetCardTypeDefault for it.
        /// </summary>
        private void ListBox_ButtonCodingCodingData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ListBox_ButtonCodingCodingData.SelectedIndex < 0) return;                  // AddCard check
            if (this.ButtonCodingDataInsertAtIndex > 0) return;                                 // Inserting Card check

            DataCollectionModel dataCollectionModel = (DataCollectionModel)this.ListBox_ButtonCodingCodingData.Items[this.ListBox_ButtonCodingCodingData.SelectedIndex];
            ushort oidCode = XMLDocument.GetDataCollectionModelOidCode(dataCollectionModel);
            XMLDocument.GetCardTypeDefault(oidCode);
        }

        /// <summary>
        /// Adds a card for OidCode either at the end or into the pending insert slot, keeping the
        /// ButtonCodingData rows in step with the list items. Each new row is the OID followed by
        /// the four default card-type values from GetCardTypeDefault. Nothing is added when the
        /// list is empty or the code is 0.
        /// </summary>
        private void ButtonCodingAddCard(ushort OidCode)
        {
            // Index of the last item, which outside an insert is the AddCard and equals the number
            // of real cards.
            int ListBoxButtonCodingDataCount = this.ListBox_ButtonCodingCodingData.Items.Count - 1;
            // Appending stops once the list, AddCard included, fills the 200 data rows, so every
            // list index is a row.
            if (ListBoxButtonCodingDataCount < 0 || OidCode == 0 ||
                this.ButtonCodingDataInsertAtIndex == -1 && this.ListBox_ButtonCodingCodingData.Items.Count >= XMLDocument.ButtonCodingData.Length)
            {
                return;
            }

            // Append: the AddCard is replaced by the new card and re-added after it. Example:
            // items A, B, AddCard give index 2, so the new card goes at 2, row 2 is filled and the
            // count becomes 3.
            if (this.ButtonCodingDataInsertAtIndex == -1)
            {
                // Playing time memory
                if (ListBoxButtonCodingDataCount == 0)
                {
                    // The first card starts the coding clock and enables Play.
                    this.CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // Create Play Button
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                }

                // Delete AddCard
                this.ListBox_ButtonCodingCodingData.Items.RemoveAt(ListBoxButtonCodingDataCount);
                // Add Image
                DataCollectionModel dataCollectionModel = GetDataCollectionModelFile(OidCode);
                this.ListBox_ButtonCodingCodingData.Items.Insert(ListBoxButtonCodingDataCount, dataCollectionModel);
                // Add AddCard
                this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

                ushort[] cardTypeDefault = XMLDocument.GetCardTypeDefault(OidCode).CardType;
                XMLDocument.ButtonCodingData[ListBoxButtonCodingDataCount] = new ushort[] { OidCode, cardTypeDefault[0], cardTypeDefault[1], cardTypeDefault[2], cardTypeDefault[3] };
                XMLDocument.ButtonCodingDataCount = this.ListBox_ButtonCodingCodingData.Items.Count - 1;
            }
            else if (this.ButtonCodingDataInsertAtIndex > 0)
            {
                // Insert: the placeholder at the insert index is swapped for the new card, then
                // the rows from that index on move down by one. Example: A, B, C with A selected
                // became A, AddCard, B, C with index 1; adding X gives items and rows A, X, B, C
                // with count 4.
                this.ListBox_ButtonCodingCodingData.Items.RemoveAt(this.ButtonCodingDataInsertAtIndex);
                // Add Image
                DataCollectionModel dataCollectionModel = GetDataCollectionModelFile(OidCode);
                this.ListBox_ButtonCodingCodingData.Items.Insert(this.ButtonCodingDataInsertAtIndex, dataCollectionModel);

                ushort[][] tempButtonCodingData = new ushort[200][];
                // The new row's OID is read back from the list item just inserted rather than
                // taken from OidCode.
                ushort tempOidCode = XMLDocument.GetDataCollectionModelOidCode((DataCollectionModel)this.ListBox_ButtonCodingCodingData.Items[this.ButtonCodingDataInsertAtIndex]);
                ushort[] cardTypeDefault = XMLDocument.GetCardTypeDefault(tempOidCode).CardType;
                // The full copy, the overwrite and the shifted copy leave rows before the index
                // unchanged, put the new row at the index and the old rows from the index one
                // place later; a scratch array keeps source and destination from overlapping.
                Array.Copy(XMLDocument.ButtonCodingData, 0, tempButtonCodingData, 0, XMLDocument.ButtonCodingDataCount);
                tempButtonCodingData[this.ButtonCodingDataInsertAtIndex] = new ushort[] { tempOidCode, cardTypeDefault[0], cardTypeDefault[1], cardTypeDefault[2], cardTypeDefault[3] };
                Array.Copy(XMLDocument.ButtonCodingData, this.ButtonCodingDataInsertAtIndex, tempButtonCodingData, this.ButtonCodingDataInsertAtIndex + 1, XMLDocument.ButtonCodingDataCount - this.ButtonCodingDataInsertAtIndex);
                // No AddCard is in the list at this point, so the item count equals the new card
                // count.
                XMLDocument.ButtonCodingDataCount = this.ListBox_ButtonCodingCodingData.Items.Count;        // ButtonCodingDataCount before AddCard
                Array.Copy(tempButtonCodingData, 0, XMLDocument.ButtonCodingData, 0, XMLDocument.ButtonCodingDataCount);

                // Add AddCard
                this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

                // Leaves insert mode, which unblocks selection handling, Clear All, Open and
                // Delete.
                this.ButtonCodingDataInsertAtIndex = -1;
            }

            if (this.Dispatcher.CheckAccess() == true)
            {
                // Scrolls to the item at the index computed on entry: the new card when appending,
                // the last real card when inserting.
                ListBox_ButtonCodingCodingData.ScrollIntoView(this.ListBox_ButtonCodingCodingData.Items[ListBoxButtonCodingDataCount]);
            }

            // Leaves nothing highlighted; SelectionChanged returns early for -1.
            this.ListBox_ButtonCodingCodingData.SelectedIndex = -1;
        }

        /// <summary>
        /// Each direction button appends, or fills the insert slot with, the card for its fixed OID
        /// code, then passes null to hide any visible tooltip.
        /// </summary>
        private void Image_ButtonCodingLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonCodingAddCard(4018);
            TextBoxTooltipDelegate(null);
        }

        private void Image_ButtonCodingRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonCodingAddCard(4017);
            TextBoxTooltipDelegate(null);
        }

        private void Image_ButtonCodingUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonCodingAddCard(4005);
            TextBoxTooltipDelegate(null);
        }

        private void Image_ButtonCodingDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonCodingAddCard(4006);
            TextBoxTooltipDelegate(null);
        }

        private void Image_ButtonCodingUturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonCodingAddCard(4027);
            TextBoxTooltipDelegate(null);
        }
        /// <summary>
        /// Resets list, rows, count and start time to an empty program and greys out Play;
        /// ReadFileName is kept.
        /// </summary>
        private void Image_ButtonCodingClearAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Refused while an insert placeholder is in the list.
            if (this.ButtonCodingDataInsertAtIndex != -1) return;

            this.CodingStartTime = null;

            // Delete, Except AddCard
            this.ListBox_ButtonCodingCodingData.Items.Clear();
            this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

            this.ListBox_ButtonCodingCodingData.SelectedIndex = -1;

            XMLDocument.ButtonCodingData = new ushort[200][];
            XMLDocument.ButtonCodingDataCount = 0;

            // Create Play Button
            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);

            TextBoxTooltipDelegate(null);
        }

        /// <summary>
        /// Deletes the selected item only when no insert is pending; itemsIndex is the AddCard's
        /// index and so also the card count.
        /// </summary>
        private void Image_ButtonCodingDeleteCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ButtonCodingDataInsertAtIndex == -1)
            {
                int itemsIndex = this.ListBox_ButtonCodingCodingData.Items.Count - 1;
                int selectedIndex = this.ListBox_ButtonCodingCodingData.SelectedIndex;

                // With the AddCard itself selected, it is removed and re-added, so the list keeps
                // its length and the count is recomputed to the same value.
                if (selectedIndex == itemsIndex)
                {
                    this.ListBox_ButtonCodingCodingData.Items.RemoveAt(itemsIndex);
                    this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

                    XMLDocument.ButtonCodingData[itemsIndex] = new ushort[5];
                    XMLDocument.ButtonCodingDataCount = this.ListBox_ButtonCodingCodingData.Items.Count - 1;        // ButtonCodingDataCount before AddCard
                }
                else if (selectedIndex >= 0 && selectedIndex < itemsIndex)
                {
                    // A real card is removed from the list and the rows after it move up one via a
                    // scratch copy. Example: A, B, C, D with B selected (itemsIndex 4) copies C
                    // and D into rows 1 and 2, and the count becomes 3 from the list.
                    this.ListBox_ButtonCodingCodingData.Items.RemoveAt(selectedIndex);

                    ushort[][] copyArray = new ushort[200][];
                    Array.Copy(XMLDocument.ButtonCodingData, 0, copyArray, 0, itemsIndex);
                    Array.Copy(copyArray, selectedIndex + 1, XMLDocument.ButtonCodingData, selectedIndex, itemsIndex - selectedIndex - 1);

                    XMLDocument.ButtonCodingData[itemsIndex] = new ushort[5];
                    XMLDocument.ButtonCodingDataCount = this.ListBox_ButtonCodingCodingData.Items.Count - 1;        // ButtonCodingDataCount before AddCard
                }

            }

            // Selection is cleared and the tooltip hidden even when no deletion happened.
            this.ListBox_ButtonCodingCodingData.SelectedIndex = -1;
            TextBoxTooltipDelegate(null);
        }

        /// <summary>
        /// Moves the AddCard placeholder to just after the selected card and records that index, so
        /// the next card button fills it through ButtonCodingAddCard. Example: A, B, C with B
        /// selected becomes A, B, AddCard, C and an insert index of 2.
        /// </summary>
        private void Image_ButtonCodingInsertCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int selectedIndex = this.ListBox_ButtonCodingCodingData.SelectedIndex;
            if (this.ButtonCodingDataInsertAtIndex == -1)
            {
                // Only a real card may be the anchor, never the AddCard. A second Insert press
                // while inserting does nothing, and so does a press on a full list.
                if (selectedIndex >= 0 && selectedIndex < this.ListBox_ButtonCodingCodingData.Items.Count - 1 &&
                    this.ListBox_ButtonCodingCodingData.Items.Count < XMLDocument.ButtonCodingData.Length)
                {
                    // Delete AddCard
                    this.ListBox_ButtonCodingCodingData.Items.RemoveAt(this.ListBox_ButtonCodingCodingData.Items.Count - 1);
                    // Add AddCard
                    this.ListBox_ButtonCodingCodingData.Items.Insert(selectedIndex + 1, new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

                    this.ButtonCodingDataInsertAtIndex = selectedIndex + 1;
                }
            }

            TextBoxTooltipDelegate(null);
        }

        /// <summary>
        /// Saves the current rows as XML at the chosen path, passing the last opened file name and
        /// the start time, either of which may be null. A failure in the save is shown in a message
        /// box instead of being thrown on.
        /// </summary>
        private void Image_ButtonCodingSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog SaveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                // Set filter for file extension and default file extension
                Filter = "Text (XML Document) (*.xml)|*.xml",
                FilterIndex = 1,
                RestoreDirectory = true,
                Title = "Save a MELDEVIK Programmer File",
                FileName = "MELDEVIK Button Coding " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xml"
            };

            // Display SaveFileDialog by calling ShowDialog method
            if (SaveFileDialog.ShowDialog() == true)
            {
                try
                {
                    string[] codingData = { SaveFileDialog.FileName, this.ReadFileName };

                    XMLDocument.SaveButtonCodingXmlDocument("Button Coding", codingData, this.CodingStartTime);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, SaveFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Loads rows from an XML file and rebuilds the list from them; when
        /// ReadButtonCodingXmlDocument returns false the list and fields are left as they were.
        /// </summary>
        private void Image_ButtonCodingOpen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Refused while an insert placeholder is in the list.
            if (this.ButtonCodingDataInsertAtIndex != -1) return;

            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Text (XML Document) (*.xml)|*.xml",
                FilterIndex = 1,
                RestoreDirectory = true,
                Title = "Open a MELDEVIK Programmer File",
                FileName = ""
            };

            // Display OpenFileDialog by calling ShowDialog method
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    if (XMLDocument.ReadButtonCodingXmlDocument("Button Coding", openFileDialog.FileName))
                    {
                        this.ListBox_ButtonCodingCodingData.Items.Clear();
                        this.ListBox_ButtonCodingCodingData.SelectedIndex = -1;
                        if (XMLDocument.ButtonCodingDataCount > 0)
                        {
                            int cards = 0;
                            for (int n = 0; n < XMLDocument.ButtonCodingDataCount; n++)
                            {
                                // Cards are rebuilt from the OID code in the first value of each
                                // entry. An entry with no card image is dropped from the data
                                // too, so list and data indexes stay the same.
                                string? tempPath = Commands.GetCardFilePath(XMLDocument.ButtonCodingData[n][0]);
                                if (tempPath != null)
                                {
                                    this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(tempPath) });
                                    XMLDocument.ButtonCodingData[cards++] = XMLDocument.ButtonCodingData[n];
                                }
                            }
                            // Example: three entries with the second lacking a card image move
                            // rows 0 and 2 to 0 and 1, giving a count of 2.
                            XMLDocument.ButtonCodingDataCount = cards;
                            // Add AddCard
                            this.ListBox_ButtonCodingCodingData.Items.Add(new DataCollectionModel() { Path = new Uri(Constants.ButtonCodingAddCard) });

                            // An opened program is ready to play once a serial number is known.
                            if (BluetoothLEClass.SerialNumber != null)
                            {
                                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                            }
                        }

                        // After a successful read the file name and a fresh start time are
                        // recorded for the next save, even if the file held no entries.
                        this.ReadFileName = Path.GetFileName(openFileDialog.FileName);
                        this.CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, openFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Exports the current program through SaveButtonCodingToPythonFile and, once that
        /// succeeds, switches the Python icon to its colored image; an exception skips the icon
        /// change and is shown in a message box.
        /// </summary>
        private void Image_ButtonCodingPython_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                // Set filter for file extension and default file extension
                Filter = "Python (*.py)|*.py",
                FilterIndex = 1,
                RestoreDirectory = true,
                Title = "Save a Python File",
                FileName = "MELDEVIK Button Coding " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".py"
            };

            // Display SaveFileDialog by calling ShowDialog method
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    XMLDocument.SaveButtonCodingToPythonFile("ButtonCoding", saveFileDialog.FileName);

                    if (this.Dispatcher.CheckAccess() == true)
                    {
                        this.Image_ButtonCodingPython.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.ButtonCodingPythonColor));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, saveFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Drives the run state from the button's current color. DeepSkyBlue with a known serial
        /// number subscribes once to notifications, sends the program with SetButtonCoding and on
        /// success shows Stop in BlueViolet; without a serial number it shows the wait tooltip.
        /// BlueViolet sends SetPause and on success returns to Play. Any other color, such as
        /// DarkGray, does nothing.
        /// </summary>
        private async void Button_ButtonCodingPlay_Click(object sender, RoutedEventArgs e)
        {
            SolidColorBrush solidColorBrush = (SolidColorBrush)this.Button_ButtonCodingPlay.Background;

            // Creating a Play Button
            if (solidColorBrush.Color == Brushes.DeepSkyBlue.Color)
            {
                // before executing
                if (BluetoothLEClass.SerialNumber != null)
                {
                    // The flag keeps one subscription across repeated plays; it is removed only
                    // when the window closes.
                    if (RegisteredOnReadCharacteristicValueChanged == false)
                    {
                        RegisteredOnReadCharacteristicValueChanged = true;
                        BluetoothLEClass.ReadCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                    }

                    // If SetButtonCoding returns false the button stays DeepSkyBlue, so a later
                    // click retries.
                    if (await Commands.SetButtonCoding() == true)
                    {
                        // Create a Hourglass Button
                        ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Stop"), Colors.BlueViolet, Visibility.Hidden, Visibility.Visible);
                    }
                }
                else
                {
                    string text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering");
                    TextBoxTooltipDelegate(text);
                }
            }
            // Creating a Hourglass Button
            else if (solidColorBrush.Color == Brushes.BlueViolet.Color)       // Hourglass Button
            {
                // If SetPause returns false the button stays BlueViolet, so the next click tries
                // the pause again.
                if (await Commands.SetPause() == true)       // to End Execultion
                {
                    // Create Play Button
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                }
            }
        }
    }
}
