/*
 * Edits a card sequence in a WPF window and runs it on a Bluetooth LE device through Commands. The
 * sequence list holds the start card, the picked cards, then either a placeholder or an end card,
 * and it mirrors the shared XMLDocument.DrawingData rows index by index. Each row is a card code
 * plus four values, and DrawingDataCount counts the rows. Picking from the palette list appends a
 * card, or fills a placeholder that the insert button opened while DrawingDataInsertAtIndex holds
 * its position. The Play button's background colour is the play state: grey does nothing, blue is
 * ready, violet is running.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using System.Windows.Threading;

namespace GarriNor
{
    /// <summary>
    /// Drawing.xaml 的互動邏輯
    /// </summary>
    public partial class Drawing : Window
    {
        /// <summary>
        /// Half-second timer started on load and stopped on close; each tick runs OnDrawingEvent.
        /// </summary>
        private readonly DispatcherTimer DispatcherThreadDrawingEvent = new DispatcherTimer();
        /// <summary>
        /// Flipped on every tick, so it is true after odd ticks and false after even ones.
        /// </summary>
        bool DispatcherThreadDrawingEventTick = false;
        /// <summary>
        /// Cleared when the window closes.
        /// </summary>
        bool KeepAlive { get; set; } = true;
        /// <summary>
        /// Set once Play has subscribed to device notifications, so the subscription is never added
        /// twice and Closing knows to remove it.
        /// </summary>
        bool RegisteredOnReadCharacteristicValueChanged = false;
        /// <summary>
        /// Set when the first card follows the start card or a file is opened, cleared by Clear
        /// All, and handed to the XML save.
        /// </summary>
        private string CodingStartTime;
        /// <summary>
        /// -1 when no insert is pending, otherwise the list index of the placeholder that the next
        /// picked card replaces (always at least 1).
        /// </summary>
        private int DrawingDataInsertAtIndex = -1;
     
        /// <summary>
        /// File name only, without its folder, of the last opened file; passed with the save path
        /// when saving.
        /// </summary>
        private string? ReadFileName;
        /// <summary>
        /// Palette category whose icon is highlighted: 0 is the default cards, 1 is the number
        /// cards.
        /// </summary>
        private int DrawingCategorySelectedIndex;
        public Drawing()
        {
            InitializeComponent();
            // Setup needs the named controls from the XAML, so it runs on Loaded rather than here.
            Loaded += Window_Loaded;
            Closing += Drawing_Closing;
            // Nearest-neighbour scaling keeps the card bitmaps from blurring when they are
            // resized.
            RenderOptions.SetBitmapScalingMode(this, System.Windows.Media.BitmapScalingMode.NearestNeighbor);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The palette opens on the default category, which matches the highlight set by
            // DispatcherToChangeCategoryImageSource(0) below.
            foreach (string str in Constants.FileDrawingCategoryDefault)
                ListBox_DrawingCardList.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(str) });
            
            // The list begins as the start card plus the add placeholder, so the last index is
            // where the next card lands.
            ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingStartCard) });
            ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });
           
            //CodingData
            ushort Code = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)ListBox_DrawingData.Items[0]);
            // The row count here is the limit that the append and insert checks read through
            // DrawingData.Length.
            XMLDocument.DrawingData = new ushort[200][];
            // Row 0 is the start card's code with four zero values; the placeholder gets no row,
            // so the count is 1.
            XMLDocument.DrawingData[0] = new ushort[5] { Code, 0, 0, 0, 0 };
            XMLDocument.DrawingDataCount = 1;

            if (BluetoothLEClass.BluetoothLEDeviceName != null)
                Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Drawing_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;

            // Play starts grey, so clicking it does nothing until an end card completes the
            // sequence.
            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
            DispatcherToChangeCategoryImageSource(0);
            // Only the default icon is touched by the call above, so the number icon is set to its
            // plain image here.
            Image_DrawingCategoryNumber.Source = new BitmapImage(new Uri(Constants.DrawingCategoryGroupImage[1]));
            Image_DrawingPython.Source = new BitmapImage(new Uri(Constants.DrawingPython));

            DispatcherThreadDrawingEvent.Tick += OnDrawingEvent;
            DispatcherThreadDrawingEvent.Interval = TimeSpan.FromSeconds(0.5);
            DispatcherThreadDrawingEvent.Start();
        }

        /// <summary>
        /// Runs as async void, so WPF regains control at the await and the window keeps closing
        /// while the pause command is sent.
        /// </summary>
        private async void Drawing_Closing(object? sender, CancelEventArgs e)
        {
            KeepAlive = false;
            DispatcherThreadDrawingEvent.Stop();

            if (RegisteredOnReadCharacteristicValueChanged)
            {
                // The handler is removed before the pause command, so a notification during
                // closing no longer updates the button.
                BluetoothLEClass.ReadCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;
                await Commands.SetPauseToStepper();
            }
        }

        private void OnDrawingEvent(object? sender, EventArgs e)
        {
            // DispatcherTimer ticks on the UI thread, so this check passes and the flag toggles on
            // each tick.
            if (Dispatcher.CheckAccess())
            {
                if (!DispatcherThreadDrawingEventTick)
                {
                    DispatcherThreadDrawingEventTick = true;
                    return;
                }
                else
                    DispatcherThreadDrawingEventTick = false;
            }
        }
     
        /// <summary>
        /// Raised on a Bluetooth callback thread; the button update below marshals itself onto the
        /// UI thread.
        /// </summary>
        private void OnReadCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            ushort[]? ushort_Buffer = Commands.ReadBuffer(args);

            // Element 1 equal to the end code sets the button back to blue Play, so the next click
            // starts the sequence again.
            if (ushort_Buffer[1] == Constants.CARD_STOP)
            {
                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
            }
        }

        private delegate void TextBoxTooltipCallDelegate(string? text);
        /// <summary>
        /// Shows, replaces or hides the tooltip; it calls itself through Dispatcher.Invoke when
        /// called off the UI thread.
        /// </summary>
        private void TextBoxTooltipDelegate(string? text)
        {
            if (!Dispatcher.CheckAccess())
            {
                TextBoxTooltipCallDelegate d = TextBoxTooltipDelegate;
                Dispatcher.Invoke(d, text);
            }
            else
            {
                // Hiding a tooltip that is already hidden does nothing.
                if (Stack_DrawingTooltip.Visibility == Visibility.Hidden && text == null) return;

                // A visible tooltip is hidden by any call except one that brings new text while no
                // serial number is known; that call replaces the text. For example, a second Play
                // click before registration keeps the wait message up, but once a serial number
                // exists, a second call hides it.
                if (Stack_DrawingTooltip.Visibility == Visibility.Visible && !(BluetoothLEClass.SerialNumber == null && text != null))
                {
                    Stack_DrawingTooltip.Visibility = Visibility.Hidden;
                    return;
                }

                TextBox_DrawingTooltip.Clear();
                TextBox_DrawingTooltip.AppendText(text);
                Stack_DrawingTooltip.Visibility = Visibility.Visible;
                return;
            }
        }

        private delegate void ButtonContentUpdateCallDelegate(string? text, System.Windows.Media.Color color, Visibility v1, Visibility v2);
        /// <summary>
        /// Sets the Play button's text, which of the play and stop images shows (v1, v2) and its
        /// colour; the colour is what the Play click later reads as the state.
        /// </summary>
        private void ButtonContentUpdateDelegate(string? text, System.Windows.Media.Color color, Visibility v1, Visibility v2)
        {
            if (!Dispatcher.CheckAccess())
            {
                ButtonContentUpdateCallDelegate d = ButtonContentUpdateDelegate;
                Dispatcher.Invoke(d, text, color, v1, v2);
                return;
            }

            Button_DrawingPlay.Content = text;
            
            Image_DrawingPlay.Visibility = v1;
            Image_DrawingStop.Visibility = v2;

            // Blue means ready to play, so without a live device it is turned grey and clicks on
            // Play are ignored.
            if (color == Colors.DeepSkyBlue && BluetoothLEClass.BluetoothLEDeviceAlive == null)
                color = Colors.DarkGray;

            Button_DrawingPlay.Background = new SolidColorBrush(color) { Opacity = 1 };
        }

        /// <summary>
        /// Moves the highlight: the old category icon gets its plain image and the new one its
        /// coloured image. Indexes other than 0 and 1 change no image but are still stored. Off the
        /// UI thread nothing happens.
        /// </summary>
        private void DispatcherToChangeCategoryImageSource(int NewCategoryIndex)
        {
            if (Dispatcher.CheckAccess())
            {
                switch (DrawingCategorySelectedIndex)
                {
                    case 0: Image_DrawingCategoryDefault.Source = new BitmapImage(new Uri(Constants.DrawingCategoryGroupImage[DrawingCategorySelectedIndex])); break;
                    case 1: Image_DrawingCategoryNumber.Source = new BitmapImage(new Uri(Constants.DrawingCategoryGroupImage[DrawingCategorySelectedIndex])); break;
                }
                switch (NewCategoryIndex)
                {
                    case 0: Image_DrawingCategoryDefault.Source = new BitmapImage(new Uri(Constants.DrawingCategoryGroupImageColor[NewCategoryIndex])); break;
                    case 1: Image_DrawingCategoryNumber.Source = new BitmapImage(new Uri(Constants.DrawingCategoryGroupImageColor[NewCategoryIndex])); break;
                    default: break;
                }
                DrawingCategorySelectedIndex = NewCategoryIndex;
            }
        }

        /// <summary>
        /// Adds the picked palette card to the sequence: it is appended at the end, or it fills the
        /// pending insert placeholder.
        /// </summary>
        private void ListBox_DrawingCardList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises this event again; the call returns here.
            if (ListBox_DrawingCardList.SelectedIndex < 0)
            {
                return;
            }

            // The last list item is the placeholder or the end card, so this index is where an
            // appended card goes.
            int ItemIndex = ListBox_DrawingData.Items.Count - 1;
            int ItemSelectedIndex = ListBox_DrawingCardList.SelectedIndex;

            // Appending stops once the sequence fills the 200 data rows, so every list index is a
            // row.
            if (ListBox_DrawingCardList.SelectedIndex < 0 || ItemIndex < 0 || ItemSelectedIndex < 0 ||
                DrawingDataInsertAtIndex == -1 && ListBox_DrawingData.Items.Count >= XMLDocument.DrawingData.Length)
            {
                ListBox_DrawingCardList.SelectedIndex = -1;
                return;
            }

            // Code of the current last item, the placeholder or the end code; it decides which
            // append branch runs.
            ushort CodingDataLastItem = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)ListBox_DrawingData.Items[ItemIndex]);
            ushort CodingDataNewItem = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)ListBox_DrawingCardList.Items[ItemSelectedIndex]);

            // Only one start card is allowed, at index 0, and an end card cannot follow an end
            // card.
            if (CodingDataNewItem == Constants.CARD_START || (CodingDataNewItem == Constants.CARD_STOP && CodingDataLastItem == Constants.CARD_STOP))
            {
                ListBox_DrawingCardList.SelectedIndex = -1;
                return;
            }

            
            // ItemIndex 1 means the list holds only the start card and the placeholder, so this is
            // the first card and the start time is recorded.
            if (ItemIndex == 1) CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Rows stay in step with the list: with a trailing placeholder the count is
            // Items.Count - 1, with a trailing end card it is Items.Count.
            if (DrawingDataInsertAtIndex == -1) //no Insert position, add item to last
            {

                // The trailing item here is the placeholder, since an end card after an end card
                // was rejected above. Example: [start, A, placeholder] with count 2 becomes
                // [start, A, end], with row 2 set to end and count 3.
                if (CodingDataNewItem == Constants.CARD_STOP)
                {
                    ListBox_DrawingData.Items.RemoveAt(ItemIndex);
                    ListBox_DrawingData.Items.Add(ListBox_DrawingCardList.Items[ItemSelectedIndex]); //Add Coding Item

                    ushort[] PreliminaryValues = XMLDocument.GetCardTypeDefault(CodingDataNewItem).Item2;
                    // Each new row is the card code followed by the first four default values for
                    // that card type.
                    XMLDocument.DrawingData[ItemIndex] = new ushort[5] { CodingDataNewItem, PreliminaryValues[0], PreliminaryValues[1], PreliminaryValues[2], PreliminaryValues[3] }; //after ListBox_DrawingData.Items.RemoveAt(ItemIndex)
                    XMLDocument.DrawingDataCount = ListBox_DrawingData.Items.Count; //last is no command data

                    // The sequence is complete, so Play turns blue, or grey if no device is live.
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                }
                else if (CodingDataLastItem == Constants.CARD_STOP)
                {
                    // A finished drawing keeps its end card last: the card goes before it.
                    ListBox_DrawingData.Items.Insert(ItemIndex, ListBox_DrawingCardList.Items[ItemSelectedIndex]);

                    // Example: [start, A, end] with count 3 becomes [start, A, B, end]; row 2
                    // becomes B, row 3 is rebuilt as the end row with zero values, and the count
                    // is 4.
                    ushort[] PreliminaryValues = XMLDocument.GetCardTypeDefault(CodingDataNewItem).Item2;
                    XMLDocument.DrawingData[ItemIndex] = new ushort[5] { CodingDataNewItem, PreliminaryValues[0], PreliminaryValues[1], PreliminaryValues[2], PreliminaryValues[3] };
                    XMLDocument.DrawingData[ItemIndex + 1] = new ushort[5] { Constants.CARD_STOP, 0, 0, 0, 0 };
                    XMLDocument.DrawingDataCount = ListBox_DrawingData.Items.Count;
                }
                else
                {
                    // The placeholder is replaced by the card and then added again at the end.
                    // Example: [start, placeholder] becomes [start, A, placeholder], row 1 is A
                    // and the count is 2.
                    ListBox_DrawingData.Items.RemoveAt(ItemIndex);
                    ListBox_DrawingData.Items.Insert(ItemIndex, ListBox_DrawingCardList.Items[ItemSelectedIndex]);
                    ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });

                    ushort[] PreliminaryValues = XMLDocument.GetCardTypeDefault(CodingDataNewItem).Item2;
                    XMLDocument.DrawingData[ItemIndex] = new ushort[5] { CodingDataNewItem, PreliminaryValues[0], PreliminaryValues[1], PreliminaryValues[2], PreliminaryValues[3] }; //after ListBox_DrawingData.Items.RemoveAt(ItemIndex)
                    XMLDocument.DrawingDataCount = ListBox_DrawingData.Items.Count - 1;
                }
            }
            else if (DrawingDataInsertAtIndex > 0 && CodingDataNewItem != Constants.CARD_STOP)//exist Insert position
            {
                // The placeholder that the insert button opened is replaced by the picked card.
                ListBox_DrawingData.Items.RemoveAt(DrawingDataInsertAtIndex);
                ListBox_DrawingData.Items.Insert(DrawingDataInsertAtIndex, ListBox_DrawingCardList.Items[ItemSelectedIndex]);

                // The rows are rebuilt in a scratch array: rows before the insert point are kept,
                // the new row goes in, and the later rows move down one place.
                ushort[][] Coding_BackItems = new ushort[200][];
                ushort Uid = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)ListBox_DrawingData.Items[DrawingDataInsertAtIndex]);
                ushort[] PreliminaryValues = XMLDocument.GetCardTypeDefault(Uid).Item2;

                Array.Copy(XMLDocument.DrawingData, 0, Coding_BackItems, 0, XMLDocument.DrawingDataCount);
                Coding_BackItems[DrawingDataInsertAtIndex] = new ushort[5] { Uid, PreliminaryValues[0], PreliminaryValues[1], PreliminaryValues[2], PreliminaryValues[3] };
                // Example: rows [start, A, B] with count 3, inserting C at 2, give [start, A, C,
                // B] and a count of 4 (Items.Count, since the placeholder is no longer in the
                // list).
                Array.Copy(XMLDocument.DrawingData, DrawingDataInsertAtIndex, Coding_BackItems, DrawingDataInsertAtIndex + 1, XMLDocument.DrawingDataCount - DrawingDataInsertAtIndex);
                XMLDocument.DrawingDataCount = ListBox_DrawingData.Items.Count;
                Array.Copy(Coding_BackItems, 0, XMLDocument.DrawingData, 0, XMLDocument.DrawingDataCount);


                // The insert button removed the trailing placeholder; it is added again unless the
                // list ends with the end card. CodingDataLastItem was read at the old last index,
                // which the insert button made the last real card.
                if (CodingDataLastItem != Constants.CARD_STOP) ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });
                DrawingDataInsertAtIndex = -1;
            }

            // Brings the item at the old last index into view; in append mode that is the new
            // card.
            if (Dispatcher.CheckAccess()) ListBox_DrawingData.ScrollIntoView(ListBox_DrawingData.Items[ItemIndex]);

            // Both selections are cleared so the same palette card can be picked again; the
            // handlers return early on -1.
            ListBox_DrawingData.SelectedIndex = -1;
            ListBox_DrawingCardList.SelectedIndex = -1;
        }

        /// <summary>
        /// Reads the selected sequence card's code and its default values into locals; nothing else
        /// happens while an insert is pending or with no selection.
        /// </summary>
        private void ListBox_DrawingData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox_DrawingData.SelectedIndex < 0 || DrawingDataInsertAtIndex > 0) return;

            ushort selectedCode = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)ListBox_DrawingData.Items[ListBox_DrawingData.SelectedIndex]);
            (ushort cardMean, ushort[]? cardValue) = XMLDocument.GetCardTypeDefault(selectedCode);  
        }

        private void Image_DrawingCategoryDefault_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The selection is cleared before the items so the card-list handler sees -1 and
            // returns, rather than reading an index into a list that is being emptied.
            ListBox_DrawingCardList.SelectedIndex = -1;
            ListBox_DrawingCardList.Items.Clear();
            foreach (string str in Constants.FileDrawingCategoryDefault)
                ListBox_DrawingCardList.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(str) });

            // A null text hides the tooltip if it is showing.
            TextBoxTooltipDelegate(null);
            DispatcherToChangeCategoryImageSource(0);
        }
        /// <summary>
        /// Same as the default category handler, but it loads the number cards and highlights
        /// category 1.
        /// </summary>
        private void Image_DrawingCategoryNumber_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox_DrawingCardList.SelectedIndex = -1;
            ListBox_DrawingCardList.Items.Clear();
            foreach (string str in Constants.FileDrawingCategoryNumber)
                ListBox_DrawingCardList.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(str) });

            TextBoxTooltipDelegate(null);
            DispatcherToChangeCategoryImageSource(1);
        }

        private void Image_DrawingClearAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Blocked while an insert is pending, so the placeholder position cannot be lost.
            if (DrawingDataInsertAtIndex != -1) return;

            // Resets to start plus placeholder. Count 1, the start card alone, also makes Save
            // return without a dialog.
            CodingStartTime = null;

            ListBox_DrawingData.Items.Clear();

            ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingStartCard) });
            ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });

            ListBox_DrawingData.SelectedIndex = -1;
            // A fresh array of the full size; the other rows stay null until cards are added.
            XMLDocument.DrawingData = new ushort[200][];
            XMLDocument.DrawingData[0] = new ushort[5] { Constants.CARD_START, 0, 0, 0, 0 };
            XMLDocument.DrawingDataCount = 1;

            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
            TextBoxTooltipDelegate(null);

        }
        /// <summary>
        /// Removes the selected card: either the end card when it is last and selected, or any card
        /// between the start card and the last item. The start card and the placeholder are never
        /// removed.
        /// </summary>
        private void Image_DrawingDeleteCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DrawingDataInsertAtIndex == -1)
            {
                // The last list item is compared by file name against the end card's file.
                int ItemIndex = ListBox_DrawingData.Items.Count - 1;
                int ItemSelectedIndex = ListBox_DrawingData.SelectedIndex;

                string? LastStr = System.IO.Path.GetFileName(((XMLDocument.DataCollectionModel)ListBox_DrawingData.Items[ItemIndex]).Path.ToString()); 

                // Example: [start, A, end] with count 3 becomes [start, A, placeholder]; row 2 is
                // zeroed and the count becomes 2, so Play goes grey.
                if (ItemSelectedIndex == ItemIndex && LastStr == System.IO.Path.GetFileName(Constants.DrawingStopCard))
                {
                    ListBox_DrawingData.Items.RemoveAt(ItemIndex);
                    ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });

                    XMLDocument.DrawingData[ItemIndex] = new ushort[5];
                    XMLDocument.DrawingDataCount = ListBox_DrawingData.Items.Count - 1;

                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
                }
                else if (ItemSelectedIndex > 0 && ItemSelectedIndex < ItemIndex)
                {
                    // Only indexes 1 up to ItemIndex - 1 get here, so the start card at 0 and the
                    // trailing item stay.
                    ListBox_DrawingData.Items.RemoveAt(ItemSelectedIndex);

                    // The rows after the deleted card move up one place, and the count drops by
                    // that card.
                    ushort[][] CodingItems = new ushort[200][];
                    Array.Copy(XMLDocument.DrawingData, 0, CodingItems, 0, XMLDocument.DrawingDataCount);
                    // Example: rows [start, A, B, C] with count 4, deleting index 1, copy rows 2
                    // and 3 down to 1 and 2, which gives [start, B, C] with count 3 and row 3
                    // zeroed.
                    Array.Copy(CodingItems, ItemSelectedIndex + 1, XMLDocument.DrawingData, ItemSelectedIndex, XMLDocument.DrawingDataCount - ItemSelectedIndex - 1);
                    XMLDocument.DrawingDataCount -= 1;
                    XMLDocument.DrawingData[XMLDocument.DrawingDataCount] = new ushort[5];
                }
            }

            // Selection is cleared in every case, including when an insert was pending and nothing
            // was deleted.
            ListBox_DrawingData.SelectedIndex = -1;
            TextBoxTooltipDelegate(null);
        }
        /// <summary>
        /// Needs a selection before the last item, and a list short of the 200 data rows. The last
        /// item is removed and the placeholder moves to just after the selection; the next picked
        /// card fills it.
        /// </summary>
        private void Image_DrawingInsertCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int ItemIndex = ListBox_DrawingData.Items.Count - 1;
            int ItemSelectedIndex = ListBox_DrawingData.SelectedIndex;
            // Index 0 may be chosen, which opens the placeholder right after the start card.
            if (DrawingDataInsertAtIndex == -1 && ItemSelectedIndex >= 0 && ItemSelectedIndex < ItemIndex &&
                ListBox_DrawingData.Items.Count < XMLDocument.DrawingData.Length)
            {
                // Read before the last item is removed; it tells whether an end card must be added
                // back.
                ushort Code = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)ListBox_DrawingData.Items[ItemIndex]);

                ListBox_DrawingData.Items.RemoveAt(ListBox_DrawingData.Items.Count - 1);
                ListBox_DrawingData.Items.Insert(ItemSelectedIndex + 1, new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });

                // From here on, palette picks fill this slot and delete, clear and open are
                // blocked until a card that is not the end card is placed.
                DrawingDataInsertAtIndex = ItemSelectedIndex + 1;

                // An end card is put back so it stays last.
                if (Code == Constants.CARD_STOP) ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingStopCard) });

            }

            TextBoxTooltipDelegate(null);
        }

        private void Image_DrawingSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A count below 2 means the start card alone, so there is nothing to save.
            if (XMLDocument.DrawingDataCount < 2) return;
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Text (XML Document) (*.xml)|*.xml";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Title = "Save a MELDEVIK Programmer File";
            // The default file name carries the current time as yyyyMMdd-HHmmss.
            saveFileDialog.FileName = "MELDEVIK Drawing " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xml";

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The second entry is the name of the last opened file, or null if none was
                    // opened.
                    string[] CodingFilePath = { saveFileDialog.FileName, ReadFileName };
                    // Exceptions from the save are shown in a message box instead of ending the
                    // window.
                    XMLDocument.SaveDrawingXmlDocument("Drawing", CodingFilePath, CodingStartTime);
                    return;
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, saveFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error); }
            }
        }
        private void Image_DrawingOpen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Blocked while an insert is pending, since loading replaces the rows that the pending
            // position points into.
            if (DrawingDataInsertAtIndex != -1) return;

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Text (XML Document) (*.xml)|*.xml";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = "Open a MELDEVIK Programmer File";
            openFileDialog.FileName = "";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The read fills the shared rows and count; the list is rebuilt only if a
                    // start row comes first.
                    bool Read = XMLDocument.ReadDrawingXmlDocument("Drawing", openFileDialog.FileName);
                    if (Read)
                    {
                        if (XMLDocument.DrawingDataCount > 0 && XMLDocument.DrawingData[0][0] == Constants.CARD_START)
                        {
                            ListBox_DrawingData.Items.Clear();
                            ListBox_DrawingData.SelectedIndex = -1;

                            // The rows are compacted in place: rows counts the kept rows and is
                            // never ahead of i, so a row is never overwritten before it is read.
                            int rows = 0;
                            for (int i = 0; i < XMLDocument.DrawingDataCount; i++)
                            {
                                string? path = Commands.GetCardFilePath(XMLDocument.DrawingData[i][0]);
                                // Codes without a card file add no list item and leave the data
                                // too, so list and data indexes stay the same.
                                if (path == null) continue;
                                ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(path) });
                                XMLDocument.DrawingData[rows++] = XMLDocument.DrawingData[i];
                            }
                            XMLDocument.DrawingDataCount = rows;

                            // The placeholder and a grey Play follow unless the sequence ends with the
                            // end card, which makes Play ready once a serial number is known.
                            if (XMLDocument.DrawingData[XMLDocument.DrawingDataCount - 1][0] != Constants.CARD_STOP)
                            {
                                ListBox_DrawingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.DrawingAddCard) });
                                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
                            }
                            else if (BluetoothLEClass.SerialNumber != null)
                                ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                            ListBox_DrawingData.SelectedIndex = -1;
                        }

                        // Set after any successful read, even when the list was not rebuilt.
                        ReadFileName = System.IO.Path.GetFileName(openFileDialog.FileName);
                        // The start time is taken from the moment of opening, not from the file.
                        CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, openFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error); }
            }
        }

        /// <summary>
        /// Writes the current sequence to a .py file through XMLDocument; when the write succeeds,
        /// the Python icon switches to its coloured image.
        /// </summary>
        private void Image_DrawingPython_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Python (*.py)|*.py";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Title = "Save a Python File";
            saveFileDialog.FileName = "MELDEVIK Drawing " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".py";

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    XMLDocument.SaveDrawingToPythonFile("Drawing", saveFileDialog.FileName);

                    if(Dispatcher.CheckAccess()) Image_DrawingPython.Source = new BitmapImage(new Uri(Constants.DrawingPythonColor));
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, saveFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error); }
            }
        }

        /// <summary>
        /// The button's background colour selects the action: blue starts the sequence, violet
        /// pauses it, and any other colour does nothing.
        /// </summary>
        private async void Button_DrawingPlay_Click(object sender, RoutedEventArgs e)
        {
            // The cast holds because every background is set by ButtonContentUpdateDelegate, which
            // always uses a SolidColorBrush.
            SolidColorBrush brush = (SolidColorBrush)Button_DrawingPlay.Background;
            if (brush.Color == Brushes.DeepSkyBlue.Color) //Play     
            {
                // A serial number is needed before playing; without one, a tooltip asks the user
                // to wait.
                if (BluetoothLEClass.SerialNumber != null)
                {
                    // The subscription is made on the first play only; a second one would run the
                    // end-card handler twice for each notification.
                    if (!RegisteredOnReadCharacteristicValueChanged)
                    {
                        RegisteredOnReadCharacteristicValueChanged = true;
                        BluetoothLEClass.ReadCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                    }

                   // The button becomes violet Stop only when the device accepts the command; on
                   // failure it stays blue.
                   if (await Commands.SetDrawing())
                        ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Stop"), Colors.BlueViolet, Visibility.Hidden, Visibility.Visible);
                }
                else
                {
                    string str = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "ToolTip_WaitForRegistering");
                    TextBoxTooltipDelegate(str);
                }
            }
            else if (brush.Color == Brushes.BlueViolet.Color)
            { 
                // After a successful pause the button goes back to blue Play, so the next click
                // sends the sequence again.
                if (await Commands.SetPause())
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
            }
        }
    }
}
