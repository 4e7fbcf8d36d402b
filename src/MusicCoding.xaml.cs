/*
 * Runs a window for building a tune from cards: cards picked from a category list are appended to,
 * or inserted into, a coding list that is mirrored row by row in the shared XMLDocument.MusicData
 * table (200 slots of five ushorts, with the number of used rows in MusicDataCount). The coding
 * list holds one add-card placeholder beyond the tune rows, so its item count is always one more
 * than the row count. Two index fields act as modes: a pending insert and an open note editor, and
 * most actions refuse to run while either is set. The tune can be saved or opened as XML, exported
 * as a .py file, and played over Bluetooth LE, where a stop notification from the device resets
 * the play button.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GarriNor
{
    public partial class MusicCoding : Window
    {
        /// <summary>
        /// Set once the play button has attached OnReadCharacteristicValueChanged to the read
        /// characteristic; it keeps the handler from being attached twice, and closing detaches it
        /// and pauses the stepper only when it is set.
        /// </summary>
        private bool RegisteredOnReadCharacteristicValueChanged;
        /// <summary>
        /// Cleared when the window starts closing.
        /// </summary>
        private bool KeepAlive { get; set; } = true;

        /// <summary>
        /// Category whose image is currently coloured (0 for the default list, 1 for the flat/sharp
        /// list); DispatcherToChangeCategoryImageSource reads it to turn the old category's image
        /// back to plain before colouring the new one.
        /// </summary>
        private int MusicCodingCategorySelectedIndex;
        /// <summary>
        /// Coding-list row whose note value is being edited, or -1 while the note panel is closed.
        /// While it is set, delete and insert act on this row instead of the list selection, and
        /// card picking, clear all, open, save, export and play are refused.
        /// </summary>
        private int MusicCodingMusicNoteSelectedIndex = -1;
        /// <summary>
        /// Position of the placeholder moved in by the insert button, or -1 when no insert is
        /// pending; the next card picked fills it. It is only ever set to the selected row plus
        /// one, so a pending value is at least 1.
        /// </summary>
        private int MusicCodingDataInsertAtIndex = -1;
        /// <summary>
        /// Start-time text handed to the XML save; stamped when the first card goes into an empty
        /// list or a file is opened, and cleared by clear all.
        /// </summary>
        private string CodingStartTime;
        /// <summary>
        /// File name, without its folder, of the last opened file; saving passes it along with the
        /// new path.
        /// </summary>
        private string ReadFileName;

        /// <summary>
        /// Half-second timer on the window's dispatcher, started when the window loads and stopped
        /// when it closes.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer DispatcherThreadMusicCodingEvent = new();
        /// <summary>
        /// Flipped by every timer tick.
        /// </summary>
        private bool DispatcherThreadMusicCodingEventTick;

        public MusicCoding()
        {
            InitializeComponent();
            // Filling the lists and the shared table is left to Window_Loaded; only the event
            // wiring happens here.
            this.Loaded += new System.Windows.RoutedEventHandler(Window_Loaded);
            this.Closing += new CancelEventHandler(MusicCoding_Closing);

            System.Windows.Media.RenderOptions.SetBitmapScalingMode(this, System.Windows.Media.BitmapScalingMode.HighQuality);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The card list starts on the default category, matching the category image coloured
            // further down.
            foreach (string v in Constants.FileMusicCodingCategoryDefault)
            {
                ListBox_MusicCodingCardList.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(v) });
            }

            // The coding list starts with just the placeholder, so its item count of 1 means zero
            // tune rows.
            ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });

            // Resets the shared table, discarding any tune left in XMLDocument. Its length of 200
            // is the capacity that both the append and the insert guards compare the list count
            // against.
            XMLDocument.MusicData = new ushort[200][];
            XMLDocument.MusicDataCount = 0;

            // The device name is appended to the title only when a connected device name is known.
            if (BluetoothLEClass.BluetoothLEDeviceName != null)
            {
                Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "MusicCoding_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;
            }

            // Dark gray is neither of the two colours Button_MusicCodingPlay_Click acts on, so the
            // play button does nothing until a card is added or a file is opened.
            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), System.Windows.Media.Colors.DarkGray, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);
            // With MusicCodingCategorySelectedIndex still 0, this first resets and then colours
            // the default category image.
            DispatcherToChangeCategoryImageSource(0);
            // The flat/sharp image is set to plain here, because the call above touches only
            // category 0.
            Image_MusicCodingCategoryFlatSharp.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingCategoryGroupImage[1]));
            Image_MusicCodingPython.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingPython));

            DispatcherThreadMusicCodingEvent.Tick += OnMusicCodingEvent;
            // Ticks arrive on the UI thread, since a DispatcherTimer raises Tick through the
            // window's dispatcher.
            DispatcherThreadMusicCodingEvent.Interval = TimeSpan.FromSeconds(0.5);
            DispatcherThreadMusicCodingEvent.Start();
        }

        /// <summary>
        /// Closing is not cancelled, and the handler returns to the caller at its first await, so
        /// the window can finish closing before the pause command completes.
        /// </summary>
        private async void MusicCoding_Closing(object sender, CancelEventArgs e)
        {
            KeepAlive = false;
            DispatcherThreadMusicCodingEvent.Stop();
            if (RegisteredOnReadCharacteristicValueChanged)
            {
                // Detached before the pause is sent, so a stop notification arriving during
                // shutdown does not reach this window's button.
                BluetoothLEClass.ReadCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;
                await Commands.SetPauseToStepper();
            }
        }

        /// <summary>
        /// Each tick flips DispatcherThreadMusicCodingEventTick: a tick that finds it false sets it
        /// and returns, and the next tick clears it. Nothing else is driven from here.
        /// </summary>
        private void OnMusicCodingEvent(object sender, EventArgs e)
        {
            // Events occur in a DispatcherThread, so the check is unnecessary.
            if (Dispatcher.CheckAccess())
            {
                if (!DispatcherThreadMusicCodingEventTick)
                {
                    DispatcherThreadMusicCodingEventTick = true;
                    return;
                }

                DispatcherThreadMusicCodingEventTick = false;
            }
        }

        /// <summary>
        /// May be raised off the UI thread; ButtonContentUpdateDelegate marshals itself to the
        /// dispatcher. When the second word of the decoded buffer equals CARD_STOP, the button
        /// returns to Play in sky blue, or gray if no live device is known.
        /// </summary>
        private void OnReadCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            ushort[] cmdReads = Commands.ReadBuffer(args);
            if (cmdReads[1] == Constants.CARD_STOP)
            {
                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), System.Windows.Media.Colors.DeepSkyBlue, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);
            }
        }

        private delegate void TextBoxTooltipCallDelegate(string text);
        /// <summary>
        /// Shows text in the tooltip panel or hides it. Null hides a visible panel and is ignored
        /// when the panel is hidden. Once a serial number is known, any call on a visible panel
        /// hides it, even with text. Otherwise the text replaces the old content and the panel is
        /// shown. For example, clicking play before registration shows the waiting message; a
        /// second click while still unregistered rewrites it; after registration the next call
        /// hides it.
        /// </summary>
        private void TextBoxTooltipDelegate(string text)
        {
            // Illegal operation on a thread that has not accessed the WPF GUI component.
            if (Dispatcher.CheckAccess() == false)
            {
                // Re-invokes itself synchronously on the UI thread with the same text, then
                // returns so the body runs only once.
                TextBoxTooltipCallDelegate delegates = new(TextBoxTooltipDelegate);
                Dispatcher.Invoke(delegates, new object[] { text });
                return;
            }

            if (Stack_MusicCodingTooltip.Visibility == System.Windows.Visibility.Hidden && text == null)
            {
                return;
            }

            if (Stack_MusicCodingTooltip.Visibility == System.Windows.Visibility.Visible && (BluetoothLEClass.SerialNumber != null || text == null))
            {
                Stack_MusicCodingTooltip.Visibility = System.Windows.Visibility.Hidden;
                return;
            }

            TextBox_MusicCodingTooltip.Clear();
            TextBox_MusicCodingTooltip.AppendText(text);
            Stack_MusicCodingTooltip.Visibility = System.Windows.Visibility.Visible;
        }

        private delegate void ButtonContentUpdateCallDelegate(string text, System.Windows.Media.Color color, System.Windows.Visibility v1, System.Windows.Visibility v2);
        /// <summary>
        /// Sets the play button's caption, the play and stop icons' visibility, and its background
        /// colour, marshalling to the UI thread first when needed. The colour doubles as the
        /// button's state, which Button_MusicCodingPlay_Click reads back.
        /// </summary>
        private void ButtonContentUpdateDelegate(string text, System.Windows.Media.Color color, System.Windows.Visibility v1, System.Windows.Visibility v2)
        {
            if (Dispatcher.CheckAccess() == false)
            {
                ButtonContentUpdateCallDelegate delegates = new(ButtonContentUpdateDelegate);
                Dispatcher.Invoke(delegates, new object[] { text, color, v1, v2 });
                return;
            }

            Button_MusicCodingPlay.Content = text;
            Image_MusicCodingPlay.Visibility = v1;
            Image_MusicCodingStop.Visibility = v2;

            // A sky-blue (playable) request turns dark gray when no live device is known, which
            // leaves the play button inert.
            if ((color == System.Windows.Media.Colors.DeepSkyBlue) && (BluetoothLEClass.BluetoothLEDeviceAlive == null))
            {
                color = System.Windows.Media.Colors.DarkGray;
            }

            Button_MusicCodingPlay.Background = new System.Windows.Media.SolidColorBrush(color) { Opacity = 1 };
        }

        /// <summary>
        /// Picking a card appends it to the end or fills the pending insert slot, keeps MusicData
        /// and MusicDataCount in step with the list, then clears both selections so the same card
        /// can be picked again.
        /// </summary>
        private void ListBox_MusicCodingCardList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing a selection below re-raises this event with -1, and that call stops here.
            if (ListBox_MusicCodingCardList.SelectedIndex < 0)
            {
                return;
            }

            int indexCodingData = ListBox_MusicCodingCodingData.Items.Count - 1;
            int indexCardList = ListBox_MusicCodingCardList.SelectedIndex;

            // ListBox_MusicCoding has an empty ListBoxItem at the end. Appending stops once the
            // list, placeholder included, fills the 200 rows, so every list index is a row.
            if (ListBox_MusicCodingCardList.SelectedIndex == -1 || MusicCodingMusicNoteSelectedIndex != -1 || indexCodingData < 0 || indexCardList < 0 ||
                MusicCodingDataInsertAtIndex == -1 && ListBox_MusicCodingCodingData.Items.Count >= XMLDocument.MusicData.Length)
            {
                // Refused picks are unselected so they do not stay highlighted.
                ListBox_MusicCodingCardList.SelectedIndex = -1;
                return;
            }

            XMLDocument.DataCollectionModel cardList = ListBox_MusicCodingCardList.Items[indexCardList] as XMLDocument.DataCollectionModel;
            ushort oidCode = XMLDocument.GetDataCollectionModelOidCode(cardList);

            // Append path: the placeholder at the last index is replaced by the card and a new
            // placeholder is added after it. With list a, + (count 2), indexCodingData is 1; the
            // list becomes a, b, +, MusicData[1] gets b's row, and the count becomes 2.
            if (MusicCodingDataInsertAtIndex == -1)
            {
                // An empty list becoming non-empty stamps the start time and makes the play button
                // playable.
                if (indexCodingData == 0)
                {
                    CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), System.Windows.Media.Colors.DeepSkyBlue, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);
                }

                ListBox_MusicCodingCodingData.Items.RemoveAt(indexCodingData);
                ListBox_MusicCodingCodingData.Items.Insert(indexCodingData, ListBox_MusicCodingCardList.Items[indexCardList]);
                ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });

                // Each row is the card's code followed by the first four defaults for that code;
                // element 3 of the row is the value the note editor changes.
                ushort[] cardTypeDefault = XMLDocument.GetCardTypeDefault(oidCode).Item2;
                XMLDocument.MusicData[indexCodingData] = new ushort[] { oidCode, cardTypeDefault[0], cardTypeDefault[1], cardTypeDefault[2], cardTypeDefault[3] };
                // Excludes the placeholder from the row count.
                XMLDocument.MusicDataCount = ListBox_MusicCodingCodingData.Items.Count - 1;
            }
            else if (MusicCodingDataInsertAtIndex > 0)
            {
                ListBox_MusicCodingCodingData.Items.RemoveAt(MusicCodingDataInsertAtIndex);
                ListBox_MusicCodingCodingData.Items.Insert(MusicCodingDataInsertAtIndex, ListBox_MusicCodingCardList.Items[indexCardList]);

                ushort[][] temp = new ushort[200][];
                ushort code = XMLDocument.GetDataCollectionModelOidCode(ListBox_MusicCodingCodingData.Items[MusicCodingDataInsertAtIndex] as XMLDocument.DataCollectionModel);
                ushort[] cardTypeDefault = XMLDocument.GetCardTypeDefault(code).Item2;

                // The shift reads from the unchanged table, so overwriting temp's slot cannot lose
                // the row that moves up.
                Array.Copy(XMLDocument.MusicData, 0, temp, 0, XMLDocument.MusicDataCount);

                temp[MusicCodingDataInsertAtIndex] = new ushort[] { code, cardTypeDefault[0], cardTypeDefault[1], cardTypeDefault[2], cardTypeDefault[3] };
                Array.Copy(XMLDocument.MusicData, MusicCodingDataInsertAtIndex, temp, MusicCodingDataInsertAtIndex + 1, (XMLDocument.MusicDataCount - MusicCodingDataInsertAtIndex));
                // Read before the placeholder is re-added, so the item count equals the new row
                // count.
                XMLDocument.MusicDataCount = ListBox_MusicCodingCodingData.Items.Count;
                Array.Copy(temp, 0, XMLDocument.MusicData, 0, XMLDocument.MusicDataCount);

                // The placeholder goes back to the end, and the insert mode ends.
                ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });
                MusicCodingDataInsertAtIndex = -1;
            }

            if (Dispatcher.CheckAccess())
            {
                // Scrolls to the position that was last before the edit; when appending, this is
                // the card just added.
                ListBox_MusicCodingCodingData.ScrollIntoView(ListBox_MusicCodingCodingData.Items[indexCodingData]);
            }

            ListBox_MusicCodingCodingData.SelectedIndex = -1;
            ListBox_MusicCodingCardList.SelectedIndex = -1;
        }

        /// <summary>
        /// Clicking a note card opens the note editor for that row; any click while the editor is
        /// open closes it. Clicks are ignored while an insert is pending.
        /// </summary>
        private void ListBox_MusicCodingCodingData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox_MusicCodingCodingData.SelectedIndex < 0)
            {
                return;
            }

            // To avoid toggling the ListBoxItem through the DispatcherTimer(),
            // don't trigger the next if statement unless the ListBox_MusicCodingMusicProgram is entered while the Editing Tempo.
            int index = (MusicCodingMusicNoteSelectedIndex == -1) ? ListBox_MusicCodingCodingData.SelectedIndex : MusicCodingMusicNoteSelectedIndex;

            if (index < 0 || MusicCodingDataInsertAtIndex > 0)
            {
                return;
            }
            
            (ushort CardType, _) = XMLDocument.GetCardTypeDefault(XMLDocument.GetDataCollectionModelOidCode(ListBox_MusicCodingCodingData.Items[ListBox_MusicCodingCodingData.SelectedIndex] as XMLDocument.DataCollectionModel));

            DispatcherImageMusicCodingEditMusicNote(CardType);
        }

        /// <summary>
        /// Returns the previously coloured category image to plain, colours the new one and records
        /// the new index. An index other than 0 or 1 matches no case, but is still stored. Nothing
        /// happens when it is called off the UI thread.
        /// </summary>
        private void DispatcherToChangeCategoryImageSource(int NewCategoryIndex)
        {
            if (Dispatcher.CheckAccess())
            {
                switch (MusicCodingCategorySelectedIndex)
                {
                    case 0:
                        {
                            Image_MusicCodingCategoryDefault.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingCategoryGroupImage[MusicCodingCategorySelectedIndex]));
                        }
                        break;
                    case 1:
                        {
                            Image_MusicCodingCategoryFlatSharp.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingCategoryGroupImage[MusicCodingCategorySelectedIndex]));
                        }
                        break;
                }

                switch (NewCategoryIndex)
                {
                    case 0:
                        {
                            Image_MusicCodingCategoryDefault.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingCategoryGroupImageColor[NewCategoryIndex]));
                        }
                        break;
                    case 1:
                        {
                            Image_MusicCodingCategoryFlatSharp.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingCategoryGroupImageColor[NewCategoryIndex]));
                        }
                        break;
                }

                MusicCodingCategorySelectedIndex = NewCategoryIndex;
            }
        }

        private void Image_MusicCodingCategoryDefault_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Unselecting first means the card-list handler, raised by the change, returns at its
            // first check instead of adding a card.
            ListBox_MusicCodingCardList.SelectedIndex = -1;
            ListBox_MusicCodingCardList.Items.Clear();
            foreach (string v in Constants.FileMusicCodingCategoryDefault)
            {
                ListBox_MusicCodingCardList.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(v) });
            }

            // Null hides a visible tooltip.
            TextBoxTooltipDelegate(null);
            DispatcherToChangeCategoryImageSource(0);
        }

        private void Image_MusicCodingCategoryFlatSharp_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same order as the default category: unselect, refill, hide the tooltip, recolour the
            // images.
            ListBox_MusicCodingCardList.SelectedIndex = -1;
            ListBox_MusicCodingCardList.Items.Clear();
            foreach (string v in Constants.FileMusicCodingCategoryFlatSharp)
            {
                ListBox_MusicCodingCardList.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(v) });
            }

            TextBoxTooltipDelegate(null);
            DispatcherToChangeCategoryImageSource(1);
        }

        /// <summary>
        /// Empties the tune: the list is reduced to the placeholder, the table is reset to 200
        /// empty slots with a count of 0, the start time is dropped and play goes gray. Refused
        /// while a note is being edited or an insert is pending.
        /// </summary>
        private void Image_MusicCodingClearAll_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MusicCodingMusicNoteSelectedIndex != -1 || MusicCodingDataInsertAtIndex != -1)
            {
                return;
            }

            CodingStartTime = null;

            ListBox_MusicCodingCodingData.Items.Clear();
            ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });
            ListBox_MusicCodingCodingData.SelectedIndex = -1;

            XMLDocument.MusicData = new ushort[200][];
            XMLDocument.MusicDataCount = 0;
            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), System.Windows.Media.Colors.DarkGray, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);

            TextBoxTooltipDelegate(null);
        }

        /// <summary>
        /// Removes a row, but only when no insert is pending. The target is the edited note row if
        /// the editor is open, otherwise the list selection.
        /// </summary>
        private void Image_MusicCodingDeleteCard_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MusicCodingDataInsertAtIndex == -1)
            {
                // The index of the last item, which is the placeholder.
                int index = ListBox_MusicCodingCodingData.Items.Count - 1;
                int value = (MusicCodingMusicNoteSelectedIndex != -1) ? MusicCodingMusicNoteSelectedIndex : ListBox_MusicCodingCodingData.SelectedIndex;

                // Selecting the placeholder recreates it and blanks its table slot; the row count
                // is unchanged.
                if (value == index)
                {
                    ListBox_MusicCodingCodingData.Items.RemoveAt(index);
                    ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });
                    XMLDocument.MusicData[index] = new ushort[5]; // Number of elements including those with default.
                    XMLDocument.MusicDataCount = ListBox_MusicCodingCodingData.Items.Count - 1;
                }
                else if (value >= 0 && value < index)
                {
                    ListBox_MusicCodingCodingData.Items.RemoveAt(value);

                    ushort[][] temp = new ushort[200][];
                    Array.Copy(XMLDocument.MusicData, 0, temp, 0, index);
                    Array.Copy(temp, value + 1, XMLDocument.MusicData, value, index - value - 1);
                    XMLDocument.MusicData[index - 1] = new ushort[5]; // Number of elements including those with default.
                    XMLDocument.MusicDataCount = ListBox_MusicCodingCodingData.Items.Count - 1;
                }
            }

            ListBox_MusicCodingCodingData.SelectedIndex = -1;

            TextBoxTooltipDelegate(null);
            // With the editor open, this call closes it, because the note index is already set.
            if (MusicCodingMusicNoteSelectedIndex != -1)
            {
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        /// <summary>
        /// Moves the placeholder from the end to just after the selected card, and the next card
        /// picked fills it. Only a real card can be chosen, not the placeholder, only one insert
        /// may be pending, and none once the list fills the 200 rows. With a, b, c, + and b
        /// selected, the list becomes a, b, +, c and the insert index is 2.
        /// </summary>
        private void Image_MusicCodingInsertCard_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The edited note row takes priority over the list selection, which the open editor
            // has cleared.
            int value = (MusicCodingMusicNoteSelectedIndex != -1) ? MusicCodingMusicNoteSelectedIndex : ListBox_MusicCodingCodingData.SelectedIndex;
            if (MusicCodingDataInsertAtIndex == -1 && value >= 0 && value < ListBox_MusicCodingCodingData.Items.Count - 1 &&
                ListBox_MusicCodingCodingData.Items.Count < XMLDocument.MusicData.Length)
            {
                ListBox_MusicCodingCodingData.Items.RemoveAt(ListBox_MusicCodingCodingData.Items.Count - 1);
                ListBox_MusicCodingCodingData.Items.Insert(value + 1, new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });
                MusicCodingDataInsertAtIndex = value + 1;
            }

            TextBoxTooltipDelegate(null);
            // Closes the note editor when it is open, the same way as delete does.
            if (MusicCodingMusicNoteSelectedIndex != -1)
            {
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        /// <summary>
        /// Toggles the note editor. It opens only when it is closed and the card is a note: the
        /// selected row becomes the edited row, the file controls are dimmed, and the duration
        /// image matching the row's element 3 is coloured (0 whole, 1 half, 3 quarter, 5 eighth, 7
        /// sixteenth; any other value colours none). While it is open, any call closes it, whatever
        /// the card type. Both paths clear the list selection.
        /// </summary>
        private void DispatcherImageMusicCodingEditMusicNote(ushort CardType)
        {
            if (Dispatcher.CheckAccess())
            {
                if (MusicCodingMusicNoteSelectedIndex == -1 && CardType == Constants.CARD_MUSICNOTE)
                {
                    MusicCodingMusicNoteSelectedIndex = ListBox_MusicCodingCodingData.SelectedIndex;
                    // The row at the selected index must exist in MusicData, because element 3 is
                    // read directly.
                    ushort selected = XMLDocument.MusicData[MusicCodingMusicNoteSelectedIndex][3];

                    Stack_MusicNote.Visibility = System.Windows.Visibility.Visible;
                    Stack_MusicCodingReadWriteFile.Opacity = 0.4;

                    // All five images are reset to plain first, so only the matching one ends up
                    // coloured.
                    Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWhole));
                    Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalf));
                    Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarter));
                    Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighth));
                    Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenth));

                    switch (selected)
                    {
                        case 0:
                            {
                                Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWholeColor));
                            }
                            break;
                        case 1:
                            {
                                Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalfColor));
                            }
                            break;
                        case 3:
                            {
                                Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarterColor));
                            }
                            break;
                        case 5:
                            {
                                Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighthColor));
                            }
                            break;
                        case 7:
                            {
                                Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenthColor));
                            }
                            break;
                    }
                    // Clearing the selection re-raises the list's selection event, which returns
                    // at its first check.
                    ListBox_MusicCodingCodingData.SelectedIndex = -1;
                }
                else if (MusicCodingMusicNoteSelectedIndex != -1)
                {
                    MusicCodingMusicNoteSelectedIndex = -1;

                    Stack_MusicNote.Visibility = System.Windows.Visibility.Hidden;
                    Stack_MusicCodingReadWriteFile.Opacity = 1;
                    ListBox_MusicCodingCodingData.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Opens the editor for the selected card. While the editor is open, the list selection has
        /// already been cleared, so this returns early; the editor is closed through the duration
        /// images, a list click, delete or insert.
        /// </summary>
        private void Image_MusicCodingEditMusicNote_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ListBox_MusicCodingCodingData.SelectedIndex == -1)
            {
                return;
            }

            (ushort CardType, _) = XMLDocument.GetCardTypeDefault(XMLDocument.GetDataCollectionModelOidCode(ListBox_MusicCodingCodingData.Items[ListBox_MusicCodingCodingData.SelectedIndex] as XMLDocument.DataCollectionModel));

            DispatcherImageMusicCodingEditMusicNote(CardType);
        }

        /// <summary>
        /// Each duration image shows its own choice, writes its code into element 3 of the edited
        /// row, then closes the editor through DispatcherImageMusicCodingEditMusicNote.
        /// </summary>
        private void Image_MusicNoteWhole_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWholeColor));
                Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalf));
                Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarter));
                Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighth));
                Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenth));

                // The whole note is stored as 0.
                XMLDocument.MusicData[MusicCodingMusicNoteSelectedIndex][3] = 0;
                // The note index is still set, so this call takes the closing path.
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        private void Image_MusicNoteHalf_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWhole));
                Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalfColor));
                Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarter));
                Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighth));
                Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenth));

                // The half note is stored as 1.
                XMLDocument.MusicData[MusicCodingMusicNoteSelectedIndex][3] = 1;
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        /// <summary>
        /// When I select the quarter note.
        /// </summary>
        private void Image_MusicNoteQuarter_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWhole));
                Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalf));
                Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarterColor));
                Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighth));
                Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenth));

                // The quarter note is stored as 3, the value the editor checks when it reopens.
                XMLDocument.MusicData[MusicCodingMusicNoteSelectedIndex][3] = 3;
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        /// <summary>
        /// When i select the eighth note.
        /// </summary>
        private void Image_MusicNoteEighth_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWhole));
                Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalf));
                Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarter));
                Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighthColor));
                Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenth));

                // The eighth note is stored as 5.
                XMLDocument.MusicData[MusicCodingMusicNoteSelectedIndex][3] = 5;
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        /// <summary>
        /// When i select the sixteenth note.
        /// </summary>
        private void Image_MusicNoteSixteenth_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                Image_MusicNoteWhole.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteWhole));
                Image_MusicNoteHalf.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteHalf));
                Image_MusicNoteQuarter.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteQuarter));
                Image_MusicNoteEighth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteEighth));
                Image_MusicNoteSixteenth.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingMusicNoteSixteenthColor));

                // The sixteenth note is stored as 7.
                XMLDocument.MusicData[MusicCodingMusicNoteSelectedIndex][3] = 7;
                DispatcherImageMusicCodingEditMusicNote(Constants.CARD_MUSICNOTE);
            }
        }

        /// <summary>
        /// Writes the tune to an XML file chosen by the user. This is refused while a note is being
        /// edited, but allowed while an insert is pending. Any exception from the write is shown in
        /// a message box titled like the dialog.
        /// </summary>
        private void Image_MusicCodingSave_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MusicCodingMusicNoteSelectedIndex != -1)
            {
                return;
            }

            SaveFileDialog fileDialog = new()
            {
                Filter = "Text (XML Document) (*.xml)|*.xml",

                FilterIndex = 1,

                RestoreDirectory = true,

                Title = "Save a MELDEVIK Programmer File",

                FileName = "MELDEVIK Music Coding " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xml",
            };

            if (fileDialog.ShowDialog() == true)
            {
                try
                {
                    // The second entry is the name of the last opened file, or null if none has
                    // been opened.
                    string[] fileNames = new string[2] { fileDialog.FileName, ReadFileName };
                    XMLDocument.SaveMusicCodingXmlDocument("Music Coding", fileNames, CodingStartTime);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, fileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Loads a tune from XML into the shared table and rebuilds the coding list from it. This
        /// is refused while a note is being edited or an insert is pending.
        /// </summary>
        private void Image_MusicCodingOpen_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MusicCodingMusicNoteSelectedIndex != -1 || MusicCodingDataInsertAtIndex != -1)
            {
                return;
            }

            OpenFileDialog openFileDialog = new()
            {
                Filter = "Text (XML Document) (*.xml)|*.xml",

                FilterIndex = 1,

                RestoreDirectory = true,

                Title = "Open a MELDEVIK Programmer File",

                FileName = "",
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The list is rebuilt only when the read reports success; on false, the list
                    // is left as it was.
                    if (XMLDocument.ReadMusicCodingXmlDocument("Music Coding", openFileDialog.FileName))
                    {
                        ListBox_MusicCodingCodingData.Items.Clear();
                        ListBox_MusicCodingCodingData.SelectedIndex = -1;

                        if (XMLDocument.MusicDataCount > 0)
                        {
                            int rows = 0;
                            // Compacts rows in place. With codes p, q, r where only q has no path,
                            // the list gets p and r, MusicData[0] is p, MusicData[1] is r, and the
                            // count becomes 2.
                            for (int i = 0; i < XMLDocument.MusicDataCount; i++)
                            {
                                // Rows whose card code has no file path get no list item and are
                                // dropped from the tune too, so list positions stay tune rows.
                                string path = Commands.GetCardFilePath(XMLDocument.MusicData[i][0]);
                                if (path != null)
                                {
                                    ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(path) });
                                    XMLDocument.MusicData[rows++] = XMLDocument.MusicData[i];
                                }
                            }
                            XMLDocument.MusicDataCount = rows;

                            // An opened tune is ready to play once a serial number is known.
                            if (BluetoothLEClass.SerialNumber != null)
                            {
                                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), System.Windows.Media.Colors.DeepSkyBlue, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);
                            }
                        }
                        // The placeholder is added even when no rows were read, so the list is
                        // never left empty.
                        ListBox_MusicCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.MusicCodingAddCard) });

                        ReadFileName = Path.GetFileName(openFileDialog.FileName);
                        // Opening restarts the start time, as adding the first card does.
                        CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, openFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Exports the tune as a .py file chosen by the user, and then swaps in the coloured export
        /// icon. This is refused while a note is being edited.
        /// </summary>
        private void Image_MusicCodingPython_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MusicCodingMusicNoteSelectedIndex != -1)
            {
                return;
            }

            SaveFileDialog fileDialog = new()
            {
                Filter = "Python (*.py)|*.py",

                FilterIndex = 1,

                RestoreDirectory = true,

                Title = "Save a Python File",

                FileName = "MELDEVIK Music Coding " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".py",
            };

            if (fileDialog.ShowDialog() == true)
            {
                try
                {
                    // The icon changes only if this call returns without throwing.
                    XMLDocument.SaveMusicCodingToPythonFile("MusicCoding", fileDialog.FileName);

                    if (Dispatcher.CheckAccess())
                    {
                        Image_MusicCodingPython.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Constants.MusicCodingPythonColor));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, fileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The button's background colour is its state: sky blue plays, blue-violet stops, and any
        /// other colour, such as dark gray, is ignored. This is refused while a note is being
        /// edited.
        /// </summary>
        private async void Button_MusicCodingPlay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MusicCodingMusicNoteSelectedIndex != -1)
            {
                return;
            }

            // Loaded and every state change assign a SolidColorBrush, so the cast holds.
            var brush = (Button_MusicCodingPlay.Background as System.Windows.Media.SolidColorBrush);
            if (brush.Color == System.Windows.Media.Brushes.DeepSkyBlue.Color)
            {
                // Playing needs a known serial number; without one, the waiting message is shown
                // instead.
                if (BluetoothLEClass.SerialNumber != null)
                {
                    if (!RegisteredOnReadCharacteristicValueChanged)
                    {
                        // Subscribed once, on the first play, so a stop reported by the device can
                        // reset the button.
                        RegisteredOnReadCharacteristicValueChanged = true;
                        BluetoothLEClass.ReadCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                    }

                    // The button switches to Stop only when sending the tune reports success.
                    if (await Commands.SetMusicNote())
                    {
                        ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Stop"), System.Windows.Media.Colors.BlueViolet, System.Windows.Visibility.Hidden, System.Windows.Visibility.Visible);
                    }
                }
                else
                {
                    string text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering");
                    TextBoxTooltipDelegate(text);
                }
            }
            else if (brush.Color == System.Windows.Media.Brushes.BlueViolet.Color)
            {
                // Stopping sends a pause, and the button returns to Play only when that succeeds.
                if (await Commands.SetPause())
                {
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), System.Windows.Media.Colors.DeepSkyBlue, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);
                }
            }
        }
    }
}
