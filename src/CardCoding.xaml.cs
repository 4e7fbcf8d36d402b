/*
 * Drives a WPF card-programming editor. A palette list offers cards, and picking one appends it
 * to, or inserts it into, a sequence list. Each item of that list is mirrored one-to-one in
 * XMLDocument's shared arrays of five-value rows: CodingData for the main program, MusicData for
 * the music sequence, and FunctionData[0] and [1] for the two functions, each with its own count.
 * A trailing add-card placeholder marks an open sequence and is not counted; once a closing card
 * takes its place, the count equals the item count. Clicking the edit-card image enters or leaves
 * the music or function sub-sequence, rebuilding the list from the chosen array, and on leaving
 * hands that sequence to Commands. The Play button's background colour is its state: Play clicks,
 * device notifications, card edits and file loading all read or set it.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Win32;

namespace GarriNor;

/// <summary>
///     Interaction logic for CardCoding.xaml
/// </summary>
public partial class CardCoding
{
    /// <summary>
    /// Signature used to run TextBoxTooltipDelegate again on the UI thread through
    /// Dispatcher.Invoke when it is called from another thread.
    /// </summary>
    private delegate void TextBoxTooltipCallDelegate(string text);

    /// <summary>
    /// Signature used the same way for ButtonContentUpdateDelegate, whose callers include the
    /// characteristic notification handler, which can be raised off the UI thread.
    /// </summary>
    private delegate void ButtonContentUpdateCallDelegate(string text,
        Color color, Visibility v1, Visibility v2);

    /// <summary>
    /// Set by the first Play that sends a program, so the characteristic's ValueChanged handler is
    /// added at most once. On close, the handler is removed and a pause is sent only when this is
    /// set.
    /// </summary>
    private bool RegisteredOnReadCharacteristicValueChanged;

    /// <summary>
    /// True once a function has been entered and its second stage set up by
    /// DispatcherImageCardCodingEditCard. The note-length handlers and the three-way mode tests
    /// read it together with FunctionCodingIndex.
    /// </summary>
    private bool FunctionCodingAlive;
    /// <summary>
    /// -1 in the main program or in music mode; 0 or 1 selects the FunctionData and
    /// FunctionDataCount entry being edited. It is set before FunctionCodingAlive when a function
    /// is entered.
    /// </summary>
    private int FunctionCodingIndex { get; set; } = -1;

    /// <summary>
    /// Palette category now shown, 0 to 4. DispatcherToChangeCategoryImageSource uses the old value
    /// to turn that image back to plain, and leaving a function reloads this category's cards.
    /// </summary>
    private int CardCodingCategorySelectedIndex;
    /// <summary>
    /// -1 outside music mode, 0 for the moment between building the music list and finishing its
    /// setup, and 1 while the music sequence is edited. Any value other than -1 counts as music
    /// mode in the tests below.
    /// </summary>
    private int MusicCodingAlive = -1;
    /// <summary>
    /// Row whose note-length panel is open, or -1 when it is closed. While it is set, palette picks
    /// are refused, and delete and insert act on this row instead of the list selection.
    /// </summary>
    private int CardCodingMusicNoteSelectedIndex = -1;
    /// <summary>
    /// List position of the add-card placeholder during an insert, or -1 when appending. It is at
    /// least 1 when set, since the placeholder goes right after a selected card.
    /// </summary>
    private int CardCodingDataInsertAtIndex = -1;

    /// <summary>
    /// Time text stored when the first card goes into a list holding only its head, or when a file
    /// is opened. Clear-all in the main program resets it to null, and it is handed to the XML
    /// save.
    /// </summary>
    private string CodingStartTime;
    /// <summary>
    /// File name, without its folder, of the last file opened; it is passed to the XML save as the
    /// second name.
    /// </summary>
    private string ReadFileName;

    private bool KeepAlive { get; set; } = true;
    /// <summary>
    /// Blink phase of the edit-card image, flipped on each timer tick while a sub-sequence is
    /// edited.
    /// </summary>
    private bool DispatcherThreadCardCodingEventTick;
    /// <summary>
    /// Ticks every 0.5 s from window load until close. A DispatcherTimer raises Tick on the UI
    /// thread.
    /// </summary>
    private readonly DispatcherTimer DispatcherThreadCardCodingEvent =
        new();

    /// <summary>
    /// True when the card closes the sequence being edited: the stop card in the main program, the
    /// sound card in the music sub-program, a function card in a function.
    /// </summary>
    private bool IsModeClosingCard(ushort oid)
    {
        // Music mode is tested first, so if the music and function fields were both set, only the
        // music stop card would count as closing.
        if (MusicCodingAlive != -1) return oid == Constants.CARD_MUSICSTOP;
        if (FunctionCodingIndex != -1) return oid == Constants.CARD_FUNCTION1 || oid == Constants.CARD_FUNCTION2;
        return oid == Constants.CARD_STOP;
    }

    /// <summary>
    /// Hooks load and close, and asks for high-quality resampling so the scaled card images render
    /// smoothly.
    /// </summary>
    public CardCoding()
    {
        InitializeComponent();

        Loaded      += Window_Loaded;
        Closing     += CardCoding_Closing;

        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
    }

    /// <summary>
    /// Sets up the main program as a head card followed by the add card, with one data row and a
    /// count of 1. The music sequence is reset to an empty 200-row array. CodingData is only
    /// overwritten at row 0, and FunctionData is left as it is.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The palette opens on the default category, which matches the highlight set by
        // DispatcherToChangeCategoryImageSource(0) below.
        foreach (var link in Constants.FileCardCodingCategoryDefault)
        {
            ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
            { Path = new Uri(link) });
        }
        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
        { Path = new Uri(Constants.CardCodingStartCard) });
        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
        { Path = new Uri(Constants.CardCodingAddCard) });

        // The head row's oid is read back from the list item, so row 0 of the data matches the
        // image shown in row 0 of the list.
        var oid = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
            ListBox_CardCodingCodingData.Items[0]);
        // Every row in the sequence arrays holds five ushorts: the card oid, then four parameter
        // values, which are zero for the head card.
        XMLDocument.CodingData[0] = [oid, 0, 0, 0, 0];
        // The count leaves out the add card, so an open program has one more list item than data
        // rows: here 2 items and a count of 1.
        XMLDocument.CodingDataCount = 1;

        XMLDocument.MusicData = new ushort[200][];
        XMLDocument.MusicDataCount = 0;

        // With no device name known, the title stays as the XAML set it.
        if (BluetoothLEClass.BluetoothLEDeviceName != null)
            Title = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name",
                "CardCoding_WindowTitle") + BluetoothLEClass.BluetoothLEDeviceName;

        // Play starts gray, the not-ready state. The Play click handler acts only on a blue or
        // violet background, so a gray button does nothing.
        ButtonContentUpdateDelegate(
            XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"),
            Colors.DarkGray, Visibility.Visible, Visibility.Hidden);

        // CardCodingCategorySelectedIndex is still 0 here, so this turns image 0 plain and then
        // colours it, leaving the default category highlighted. The other four images are given
        // their plain versions next.
        DispatcherToChangeCategoryImageSource(0);
        Image_CardCodingCategoryMotion.Source = new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[1]));
        Image_CardCodingCategoryMusic.Source = new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[2]));
        Image_CardCodingCategoryNumber.Source = new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[3]));
        Image_CardCodingCategoryTool.Source = new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[4]));
        Image_CardCodingPython.Source = new BitmapImage(new Uri(Constants.CardCodingPython));
        // Puts the edit-card image in its idle look: the default icon, 28 pixels, full opacity.
        DispatcherImageCardCodingEditCardStart(false);

        // The timer runs for the whole life of the window; OnCardCodingEvent decides on each tick
        // whether to blink.
        DispatcherThreadCardCodingEvent.Tick +=
            OnCardCodingEvent;
        DispatcherThreadCardCodingEvent.Interval =
            TimeSpan.FromSeconds(0.5);
        DispatcherThreadCardCodingEvent.Start();
    }

    /// <summary>
    /// On close, the blink timer stops. If Play ever subscribed to notifications, the handler is
    /// detached before a pause command is awaited. The close is not cancelled, so it goes on once
    /// this handler yields at its first await.
    /// </summary>
    private async void CardCoding_Closing(object sender, CancelEventArgs e)
    {
        KeepAlive = false;

        DispatcherThreadCardCodingEvent.Stop();

        if (RegisteredOnReadCharacteristicValueChanged)
        {
            BluetoothLEClass.ReadCharacteristic.ValueChanged -= OnReadCharacteristicValueChanged;

            await Commands.SetPauseToStepper();
        }
    }

    /// <summary>
    /// Blinks the edit-card image while a sub-sequence is edited. Each 0.5 s tick flips the opacity
    /// between 1.0 and 0.4, so one full blink takes a second.
    /// </summary>
    private void OnCardCodingEvent(object sender, EventArgs e)
    {
        if (!Dispatcher.CheckAccess()) return;

        // Returns unless a function is entered and fully set up, or music mode is on in either
        // stage. In the main program the image keeps whatever opacity it was left with.
        if (FunctionCodingIndex == -1 || !FunctionCodingAlive) { if (MusicCodingAlive == -1) return; }
        if (!DispatcherThreadCardCodingEventTick)
        {
            DispatcherThreadCardCodingEventTick = true;
            Image_CardCodingEditCard.Opacity = 1.0;
        }
        else
        {
            DispatcherThreadCardCodingEventTick = false;
            Image_CardCodingEditCard.Opacity = 0.4;
        }
    }

    /// <summary>
    /// Commands.ReadBuffer reads the values from the notification. When the second value equals
    /// CARD_STOP, the Play button goes back to its blue ready look. The button helper marshals this
    /// to the UI thread.
    /// </summary>
    private void OnReadCharacteristicValueChanged(Windows.Devices.Bluetooth.GenericAttributeProfile.
        GattCharacteristic sender, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs args)
    {
        if (Commands.ReadBuffer(args)[1] == Constants.CARD_STOP)
            ButtonContentUpdateDelegate(
                XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name",
                    "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
    }
    /// <summary>
    /// Shows text in the tooltip panel or hides it; null hides a visible panel and does nothing to
    /// a hidden one. A visible panel is also hidden, with the new text dropped, whenever a serial
    /// number is known. Only a hidden panel, or a visible one while no serial number is known,
    /// takes the new text.
    /// </summary>
    private void TextBoxTooltipDelegate(string text)
    {
        if (!Dispatcher.CheckAccess())
        {
            // 當 invoked from 多線程上下文時.
            TextBoxTooltipCallDelegate objTextBoxTooltipCallDelegate = TextBoxTooltipDelegate;
            // Dispatcher.Invoke is synchronous, so the calling thread waits until the UI thread
            // has run the update.
            Dispatcher.Invoke(objTextBoxTooltipCallDelegate, new object[] { text });
        }
        else
        {
            if (Stack_CardCodingTooltip.Visibility == Visibility.Hidden && text == null) return;

            if (Stack_CardCodingTooltip.Visibility == Visibility.Visible)
                if (BluetoothLEClass.SerialNumber != null || text == null)
                {
                    Stack_CardCodingTooltip.Visibility = Visibility.Hidden;
                    return;
                }

            TextBox_CardCodingTooltip.Clear();
            TextBox_CardCodingTooltip.AppendText(text);

            Stack_CardCodingTooltip.Visibility = Visibility.Visible;

            return;
        }
    }

    /// <summary>
    /// Sets Play's label, which of the play and stop icons shows, and its background. The
    /// background colour is the button's state and is read back by the Play click handler: DarkGray
    /// means not ready, DeepSkyBlue ready to run, and BlueViolet running.
    /// </summary>
    private void ButtonContentUpdateDelegate(string text, Color color,
        Visibility v1, Visibility v2)
    {
        if (!Dispatcher.CheckAccess())
        {
            // 當 invoked from 多線程上下文時.                                
            ButtonContentUpdateCallDelegate objButtonContentUpdateCallDelegate = ButtonContentUpdateDelegate;
            Dispatcher.Invoke(objButtonContentUpdateCallDelegate, new object[] { text, color, v1, v2 });
        }
        else
        {
            Button_CardCodingPlay.Content = text;
            Image_CardCodingPlay.Visibility = v1;
            Image_CardCodingStop.Visibility = v2;

            // A request for the ready colour is turned gray while no live device is known, so Play
            // stays inert without a connection.
            if (color == Colors.DeepSkyBlue && BluetoothLEClass.BluetoothLEDeviceAlive == null) color = Colors.DarkGray;
            // A new SolidColorBrush each time keeps the Play handler's cast of the background to
            // SolidColorBrush valid.
            Button_CardCodingPlay.Background = new SolidColorBrush(color) { Opacity = 1 };
        }
    }

    /// <summary>
    /// Adds the picked palette card to the sequence being edited: the main program, the music
    /// sequence or the active function. With no insert pending, the card is appended before the add
    /// card, closes the sequence as a terminator, or goes in before an existing closing card. With
    /// an insert pending, it fills the placeholder and the later data rows move down by one. Each
    /// path keeps the list item and its data row at the same index.
    /// </summary>
    private void ListBox_CardCodingCardList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Setting SelectedIndex to -1 at the end raises this event again, and this return ends
        // that second call.
        if (ListBox_CardCodingCardList.SelectedIndex < 0) return;

        // Index of the last list item, which is the add card or a closing card.
        var count1 = ListBox_CardCodingCodingData.Items.Count - 1;
        var select0 = ListBox_CardCodingCardList.SelectedIndex;
        // Palette picks are ignored while the note-length panel is open, and appending stops once
        // the list fills the 200 rows every sequence has, so every list index is a row.
        if (ListBox_CardCodingCardList.SelectedIndex < 0 ||
            CardCodingMusicNoteSelectedIndex != -1 ||
            count1 < 0 || select0 < 0 ||
            CardCodingDataInsertAtIndex == -1 && ListBox_CardCodingCodingData.Items.Count >= XMLDocument.CodingData.Length)
        {
            ListBox_CardCodingCardList.SelectedIndex = -1;
            return;
        }
        // oidx is the oid of that last item. It is compared with the picked card's oid0 to refuse
        // duplicate terminators and to choose the branch below.
        var oidx = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
            ListBox_CardCodingCodingData.Items[count1]);
        var oid0 = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
            ListBox_CardCodingCardList.Items[select0]);
        if (oid0 == Constants.CARD_START || // 不能加入起始卡
            FunctionCodingIndex == -1 && MusicCodingAlive == -1 && oid0 == Constants.CARD_STOP && oidx == Constants.CARD_STOP || // 不能重複加入停止卡
            MusicCodingAlive != -1 && oid0 == Constants.CARD_MUSICSTOP && oidx == Constants.CARD_MUSICSTOP || // 不能重複加入停止音符卡
            FunctionCodingIndex != -1 && (oid0 == Constants.CARD_FUNCTION1 && oidx == Constants.CARD_FUNCTION1 ||
                                          oid0 == Constants.CARD_FUNCTION2 && oidx == Constants.CARD_FUNCTION2))
        {
            // Each refusal clears the palette selection, so the same card can be picked again
            // later.
            ListBox_CardCodingCardList.SelectedIndex = -1;
            return;
        }

        // Append mode, because no insert placeholder is pending.
        if (CardCodingDataInsertAtIndex == -1)
        {
            // count1 is 1 when the list holds only the head card and the add card, so the first
            // card added stamps the start time. This test is made in every mode, not only the main
            // program.
            if (count1 == 1) CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Terminator cards replace the trailing add card, so nothing more can be appended
            // after them. These are a stop card in the main program, a music stop in music mode,
            // and a function card in function mode. With no placeholder left, the count
            // equals the number of list items.
            if (FunctionCodingIndex == -1 && MusicCodingAlive == -1 && oid0 == Constants.CARD_STOP ||
                MusicCodingAlive != -1 && oid0 == Constants.CARD_MUSICSTOP && oidx != Constants.CARD_MUSICSTOP ||
                FunctionCodingIndex != -1 && (oid0 == Constants.CARD_FUNCTION1 && oidx != Constants.CARD_FUNCTION1 ||
                                              oid0 == Constants.CARD_FUNCTION2 && oidx != Constants.CARD_FUNCTION2))
            {
                // The terminator takes the add card's index, count1, and its data row is written
                // at that same index.
                ListBox_CardCodingCodingData.Items.RemoveAt(count1);
                ListBox_CardCodingCodingData.Items.Add(ListBox_CardCodingCardList.Items[select0]);

                // Item2 of GetCardTypeDefault is the card's four default parameters, which are
                // copied into the row after the oid. Item1, the card type, is used by other
                // handlers.
                var cardTypeDefault = XMLDocument.GetCardTypeDefault(oid0).Item2;
                // This mode dispatch recurs throughout the file. The main program is chosen when
                // no function or music state is set, music next, and otherwise the active
                // function's array.
                if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
                {
                    XMLDocument.CodingData[count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.CodingDataCount = ListBox_CardCodingCodingData.Items.Count;
                }
                else if (MusicCodingAlive != -1)
                {
                    XMLDocument.MusicData[count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count;
                }
                else
                {
                    XMLDocument.FunctionData[FunctionCodingIndex][count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count;
                }
                // Only the main program's stop card makes Play ready; closing a function or the
                // music sequence leaves Play as it was.
                if (FunctionCodingIndex == -1 && MusicCodingAlive == -1) ButtonContentUpdateDelegate(
                    XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name",
                    "Button_Play"), Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
            }
            else if (IsModeClosingCard(oidx))
            {
                ListBox_CardCodingCodingData.Items.Insert(count1, ListBox_CardCodingCardList.Items[select0]);

                var cardTypeDefault = XMLDocument.GetCardTypeDefault(oid0).Item2;
                if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
                {
                    XMLDocument.CodingData[count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1], cardTypeDefault[2],
                            cardTypeDefault[3]];
                    // In the main program IsModeClosingCard matched oidx only against CARD_STOP,
                    // so writing CARD_STOP here is the same as writing oidx as the other two modes
                    // do.
                    XMLDocument.CodingData[count1 + 1] = [Constants.CARD_STOP, 0, 0, 0, 0];
                    XMLDocument.CodingDataCount = ListBox_CardCodingCodingData.Items.Count;

                }
                else if (MusicCodingAlive != -1)
                {
                    XMLDocument.MusicData[count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1], cardTypeDefault[2],
                            cardTypeDefault[3]];
                    XMLDocument.MusicData[count1 + 1] = [oidx, 0, 0, 0, 0];
                    XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count;
                }
                else
                {
                    XMLDocument.FunctionData[FunctionCodingIndex][count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.FunctionData[FunctionCodingIndex][count1 + 1] = [oidx, 0, 0, 0, 0];
                    XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count;
                }
            }
            else
            {
                ListBox_CardCodingCodingData.Items.RemoveAt(count1);
                ListBox_CardCodingCodingData.Items.Insert(count1, ListBox_CardCodingCardList.Items[select0]);
                ListBox_CardCodingCodingData.Items.Add(
                    new XMLDocument.DataCollectionModel { Path = new Uri(Constants.CardCodingAddCard) });

                var cardTypeDefault = XMLDocument.GetCardTypeDefault(oid0).Item2;
                if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
                {
                    XMLDocument.CodingData[count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.CodingDataCount = ListBox_CardCodingCodingData.Items.Count - 1;
                }
                else if (MusicCodingAlive != -1)
                {
                    XMLDocument.MusicData[count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count - 1;
                }
                else
                {
                    XMLDocument.FunctionData[FunctionCodingIndex][count1] = [oid0, cardTypeDefault[0], cardTypeDefault[1],
                            cardTypeDefault[2], cardTypeDefault[3]];
                    XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count - 1;
                }
            }
        }
        else if (CardCodingDataInsertAtIndex > 0 && oid0 != Constants.CARD_STOP)
        {
            ListBox_CardCodingCodingData.Items.RemoveAt(CardCodingDataInsertAtIndex);
            ListBox_CardCodingCodingData.Items.Insert(CardCodingDataInsertAtIndex,
                ListBox_CardCodingCardList.Items[select0]);

            // The data is rebuilt in a fresh 200-row array: the rows before the insert index, then
            // the new row, then the old rows from the insert index on, each moved down by one.
            // Example: data [start, A, B] with count 3, the placeholder at 2 and C picked gives
            // [start, A, C, B] with a count of 4.
            var newCodingData = new ushort[200][];
            // The oid is read back from the list item just placed, which is the same card as oid0.
            var oid = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
                ListBox_CardCodingCodingData.Items[CardCodingDataInsertAtIndex]);
            var cardTypeDefault = XMLDocument.GetCardTypeDefault(oid).Item2;

            if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
            {
                Array.Copy(XMLDocument.CodingData, 0, newCodingData, 0, XMLDocument.CodingDataCount);
                newCodingData[CardCodingDataInsertAtIndex] = [oid, cardTypeDefault[0], cardTypeDefault[1],
                        cardTypeDefault[2], cardTypeDefault[3]];
                Array.Copy(XMLDocument.CodingData, CardCodingDataInsertAtIndex, newCodingData,
                    CardCodingDataInsertAtIndex + 1,
                    XMLDocument.CodingDataCount - CardCodingDataInsertAtIndex);

                // The count is taken from the list before any add card is appended again, so it
                // covers exactly the cards.
                XMLDocument.CodingDataCount = ListBox_CardCodingCodingData.Items.Count;
                Array.Copy(newCodingData, 0, XMLDocument.CodingData, 0, XMLDocument.CodingDataCount);

                // oidx came from the list as it stood during the insert. When that list did not
                // end with the stop card, the program is still open and gets its add card back. In
                // the example, [start, A, C, B] becomes [start, A, C, B, +].
                if (oidx != Constants.CARD_STOP)
                    ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                    { Path = new Uri(Constants.CardCodingAddCard) });
            }
            else if (MusicCodingAlive != -1)
            {
                Array.Copy(XMLDocument.MusicData, 0, newCodingData, 0, XMLDocument.MusicDataCount);
                newCodingData[CardCodingDataInsertAtIndex] = [oid, cardTypeDefault[0], cardTypeDefault[1],
                        cardTypeDefault[2], cardTypeDefault[3]];
                Array.Copy(XMLDocument.MusicData, CardCodingDataInsertAtIndex, newCodingData, CardCodingDataInsertAtIndex + 1,
                    XMLDocument.MusicDataCount - CardCodingDataInsertAtIndex);

                XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count;
                Array.Copy(newCodingData, 0, XMLDocument.MusicData, 0, XMLDocument.MusicDataCount);

                // Same rule for music, with the music stop card as the closing card.
                if (oidx != Constants.CARD_MUSICSTOP)
                    ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                    { Path = new Uri(Constants.CardCodingAddCard) });
            }
            else
            {
                Array.Copy(XMLDocument.FunctionData[FunctionCodingIndex], 0, newCodingData, 0,
                    XMLDocument.FunctionDataCount[FunctionCodingIndex]);
                newCodingData[CardCodingDataInsertAtIndex] = [oid, cardTypeDefault[0], cardTypeDefault[1],
                        cardTypeDefault[2], cardTypeDefault[3]];
                Array.Copy(XMLDocument.FunctionData[FunctionCodingIndex], CardCodingDataInsertAtIndex,
                    newCodingData, CardCodingDataInsertAtIndex + 1, XMLDocument.FunctionDataCount[FunctionCodingIndex] - CardCodingDataInsertAtIndex);

                XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count;
                Array.Copy(newCodingData, 0, XMLDocument.FunctionData[FunctionCodingIndex], 0,
                    XMLDocument.FunctionDataCount[FunctionCodingIndex]);

                // In function mode either function card at the end counts as closing, so no add
                // card follows it.
                switch (oidx)
                {
                    case Constants.CARD_FUNCTION1:
                    case Constants.CARD_FUNCTION2:
                        break;
                    default:
                        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                        { Path = new Uri(Constants.CardCodingAddCard) });
                        break;
                }
            }

            // 插入功能結束
            CardCodingDataInsertAtIndex = -1;
        }
        // Brings into view the position that was last when the card was picked.
        if (Dispatcher.CheckAccess())
            ListBox_CardCodingCodingData.ScrollIntoView(ListBox_CardCodingCodingData.Items[count1]);

        // Both selections are cleared. Clearing the palette selection enters this handler again,
        // and that call returns at once.
        ListBox_CardCodingCodingData.SelectedIndex = -1;
        ListBox_CardCodingCardList.SelectedIndex = -1;
    }

    /// <summary>
    /// Clicking a sequence card toggles the note-length panel. A music-note card opens it for that
    /// row, and while the panel is open, any click closes it. Clicks are ignored while an insert is
    /// pending.
    /// </summary>
    private void ListBox_CardCodingCodingData_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ListBox_CardCodingCodingData.SelectedIndex < 0 || CardCodingDataInsertAtIndex > 0) return;

        var cardTypeDefault = XMLDocument.GetCardTypeDefault(XMLDocument.GetDataCollectionModelOidCode(
            (XMLDocument.DataCollectionModel)
            ListBox_CardCodingCodingData.Items[ListBox_CardCodingCodingData.SelectedIndex]));
        // Item1 of GetCardTypeDefault is the card's type, as opposed to its oid.
        var cardType = cardTypeDefault.Item1;

        DispatcherImageCardCodingEditMusicNote(cardType);
    }

    /// <summary>
    /// Empties the sequence being edited back to its head card and the add card. It is refused
    /// while an insert is pending.
    /// </summary>
    private void Image_CardCodingClearAll_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (CardCodingDataInsertAtIndex != -1) return;

        ListBox_CardCodingCodingData.Items.Clear();

        // In function or music mode the list restarts with that mode's own head card.
        var startCard = MusicCodingAlive != -1 ? Constants.CardCodingMusicCard :
            FunctionCodingIndex == -1 ? Constants.CardCodingStartCard : Constants.CardCodingFunctionCard[FunctionCodingIndex];

        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel { Path = new Uri(startCard) });
        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
        { Path = new Uri(Constants.CardCodingAddCard) });
        ListBox_CardCodingCodingData.SelectedIndex = -1;
        // Row 0 holds the head card, as when the window loads or a mode is entered.
        var headCard = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
            ListBox_CardCodingCodingData.Items[0]);
        // Only the main program also clears the start time and turns Play gray. In music and
        // function mode the count comes out as 2 items minus 1, leaving out the add card.
        if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
        {
            CodingStartTime = null;
            XMLDocument.CodingData = new ushort[200][];
            XMLDocument.CodingData[0] = [headCard, 0, 0, 0, 0];
            XMLDocument.CodingDataCount = 1;

            ButtonContentUpdateDelegate(XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name",
                "Button_Play"), Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
        }
        else if (MusicCodingAlive != -1)
        {
            XMLDocument.MusicData = new ushort[200][];
            XMLDocument.MusicData[0] = [headCard, 0, 0, 0, 0];
            XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count - 1;
        }
        else
        {
            XMLDocument.FunctionData[FunctionCodingIndex] = new ushort[200][];
            XMLDocument.FunctionData[FunctionCodingIndex][0] = [headCard, 0, 0, 0, 0];
            XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count - 1;
        }

        // Passing the music-note type while the panel is open closes it.
        if (CardCodingMusicNoteSelectedIndex != -1) DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);

        // Null hides the tooltip if it is showing.
        TextBoxTooltipDelegate(null);
    }

    /// <summary>
    /// Deletes the closing card at the end, or one card between the head and the last item. The
    /// head card at 0 and a trailing add card are never removed. The row acted on is the note
    /// panel's row when that panel is open, otherwise the list selection; with neither, nothing is
    /// deleted.
    /// </summary>
    private void Image_CardCodingDeleteCard_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (CardCodingDataInsertAtIndex == -1)
        {
            var count1 = ListBox_CardCodingCodingData.Items.Count - 1;
            var select0 = CardCodingMusicNoteSelectedIndex != -1
                ? CardCodingMusicNoteSelectedIndex
                : ListBox_CardCodingCodingData.SelectedIndex;

            // Kept so the middle-delete branch can tell whether the list still ends with the add
            // card, which decides how many cards remain.
            var card1Path = Path.GetFileName(((XMLDocument.DataCollectionModel)
                ListBox_CardCodingCodingData.Items[count1]).Path.ToString());

            // Deleting a trailing closing card puts the add card back in its place and zeroes its
            // row. In the main program Play is set to gray, because there is now no stop card.
            if (select0 == count1 && IsModeClosingCard(XMLDocument.GetDataCollectionModelOidCode(
                    (XMLDocument.DataCollectionModel)ListBox_CardCodingCodingData.Items[count1])))
            {
                // 移除停止卡片的功能

                ListBox_CardCodingCodingData.Items.RemoveAt(count1);
                ListBox_CardCodingCodingData.Items.Add(
                    new XMLDocument.DataCollectionModel { Path = new Uri(Constants.CardCodingAddCard) });

                if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
                {
                    // The closing card's row becomes a zero row, and the count drops by one
                    // because the add card is back. Example: [start, A, stop] becomes [start, A,
                    // +] with a count of 2.
                    XMLDocument.CodingData[count1] = new ushort[5];
                    XMLDocument.CodingDataCount = ListBox_CardCodingCodingData.Items.Count - 1;
                }
                else if (MusicCodingAlive != -1)
                {
                    XMLDocument.MusicData[count1] = new ushort[5];
                    XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count - 1;
                }
                else
                {
                    XMLDocument.FunctionData[FunctionCodingIndex][count1] = new ushort[5];
                    XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count - 1;
                }
                if (FunctionCodingIndex == -1 && MusicCodingAlive == -1) ButtonContentUpdateDelegate(
                    XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"),
                    Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
            }
            else if (select0 > 0 && select0 < count1)
            {
                // 移除其他卡片的功能

                var newCodingData = new ushort[200][];
                // The rows up to the list's item count are copied aside, so the move below reads
                // from a source that it does not overwrite.
                if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
                    Array.Copy(XMLDocument.CodingData, 0, newCodingData, 0, ListBox_CardCodingCodingData.Items.Count);
                else if (MusicCodingAlive != -1)
                    Array.Copy(XMLDocument.MusicData, 0, newCodingData, 0, ListBox_CardCodingCodingData.Items.Count);
                else
                    Array.Copy(XMLDocument.FunctionData[FunctionCodingIndex], 0, newCodingData, 0, ListBox_CardCodingCodingData.Items.Count);

                // Rows after the removed card move up one place. The list item is removed only
                // after the data has moved, because the copy lengths use the list count from
                // before the removal. The cards left are one fewer than before: two fewer than
                // the items while the add card is still last.
                var cardsLeft = ListBox_CardCodingCodingData.Items.Count -
                    (card1Path == Path.GetFileName(Constants.CardCodingAddCard) ? 2 : 1);
                if (!FunctionCodingAlive && FunctionCodingIndex == -1 && MusicCodingAlive == -1)
                {
                    // Example: [start, A, B, +] with A deleted. Rows 2 to 4 of the copy go to rows
                    // 1 to 3, row 3 is then cleared, the count becomes 4 - 2 = 2, and the list
                    // becomes [start, B, +].
                    Array.Copy(newCodingData, select0 + 1, XMLDocument.CodingData, select0,
                        ListBox_CardCodingCodingData.Items.Count - select0);

                    XMLDocument.CodingData[count1] = null;
                    XMLDocument.CodingDataCount = cardsLeft;
                }
                else if (MusicCodingAlive != -1)
                {
                    Array.Copy(newCodingData, select0 + 1, XMLDocument.MusicData, select0,
                        ListBox_CardCodingCodingData.Items.Count - select0);

                    XMLDocument.MusicData[count1] = null;
                    XMLDocument.MusicDataCount = cardsLeft;
                }
                else
                {
                    Array.Copy(newCodingData, select0 + 1, XMLDocument.FunctionData[FunctionCodingIndex], select0,
                        ListBox_CardCodingCodingData.Items.Count - select0);

                    // In function mode the vacated row becomes a zero row, where the other two
                    // modes set it to null.
                    XMLDocument.FunctionData[FunctionCodingIndex][count1] = new ushort[5];
                    XMLDocument.FunctionDataCount[FunctionCodingIndex] = cardsLeft;
                }
                ListBox_CardCodingCodingData.Items.RemoveAt(select0);
            }
        }
        // Whichever branch ran, an open note panel is closed, the selection is cleared and the
        // tooltip is hidden.
        if (CardCodingMusicNoteSelectedIndex != -1) DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);
        ListBox_CardCodingCodingData.SelectedIndex = -1;

        TextBoxTooltipDelegate(null);
    }

    /// <summary>
    /// Opens an add-card placeholder right after the selected card, so the next palette pick lands
    /// there. It needs no insert to be pending, a selected card before the last item, and fewer
    /// list items than CodingData has rows.
    /// </summary>
    private void Image_CardCodingInsertCard_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var count1 = ListBox_CardCodingCodingData.Items.Count - 1;
        var select0 = CardCodingMusicNoteSelectedIndex != -1 ? CardCodingMusicNoteSelectedIndex : ListBox_CardCodingCodingData.SelectedIndex;
        if (CardCodingDataInsertAtIndex == -1 && select0 >= 0 && select0 < count1 &&
            ListBox_CardCodingCodingData.Items.Count < XMLDocument.CodingData.Length)
        {
            var oid = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
                ListBox_CardCodingCodingData.Items[count1]);
            // When the last item's oid is 0 and the selected card is the one just before it, no
            // placeholder is made; the selection is only cleared.
            if (oid == 0 && select0 == count1 - 1)
                ListBox_CardCodingCodingData.SelectedIndex = -1;
            else
            {
                // The trailing item (add card or closing card) is removed, and a placeholder goes
                // right after the selected card. A closing card is then re-appended so it stays
                // last. Example: [S, A, B, stop] with A selected gives [S, A, +, B, stop] and an
                // insert index of 2.
                var last = ListBox_CardCodingCodingData.Items[count1];
                ListBox_CardCodingCodingData.Items.RemoveAt(ListBox_CardCodingCodingData.Items.Count - 1);
                ListBox_CardCodingCodingData.Items.Insert(select0 + 1,
                    new XMLDocument.DataCollectionModel { Path = new Uri(Constants.CardCodingAddCard) });

                // Read by the palette handler, which fills this position and then sets the field
                // back to -1.
                CardCodingDataInsertAtIndex = select0 + 1;

                // In an open program the trailing add card is not put back: [start, A, B, +] with
                // A selected becomes [start, A, +, B]. The palette handler appends it again once
                // the insert is filled, and the data rows stay untouched until then.
                if (IsModeClosingCard(oid))
                    ListBox_CardCodingCodingData.Items.Add(last);
            }
        }

        if (CardCodingMusicNoteSelectedIndex != -1) DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);

        TextBoxTooltipDelegate(null);
    }

    /// <summary>
    /// True gives the sub-sequence look, 40 pixels at 0.4 opacity, which the blink timer then
    /// animates; callers set the matching icon themselves. False restores the default icon at 28
    /// pixels and full opacity.
    /// </summary>
    private void DispatcherImageCardCodingEditCardStart(bool Start)
    {
        if (Start)
        {
            Image_CardCodingEditCard.Width = Image_CardCodingEditCard.Height = 40;
            Image_CardCodingEditCard.Opacity = 0.4;
        }
        else
            {
                Image_CardCodingEditCard.Source =
                    new BitmapImage(new Uri(Constants.CardCodingEditCardIcon));
                Image_CardCodingEditCard.Width = Image_CardCodingEditCard.Height = 28;
                Image_CardCodingEditCard.Opacity = 1;
            }
    }

    /// <summary>
    /// Opens the note-length panel for the selected row, or closes it when it is already open. On
    /// opening, field 3 of that row in the active array decides which of the five length images is
    /// coloured, and the file controls are dimmed.
    /// </summary>
    private void DispatcherImageCardCodingEditMusicNote(ushort CardType)
    {
        if (Dispatcher.CheckAccess())
        {
            if (CardCodingMusicNoteSelectedIndex == -1 && CardType == Constants.CARD_MUSICNOTE)
            {
                // The row comes from the list selection, so the panel must be opened with a card
                // selected. The delete, insert and note-length handlers then work on this index.
                CardCodingMusicNoteSelectedIndex = ListBox_CardCodingCodingData.SelectedIndex;

                ushort noteType = 0;

                // Mode is chosen here from the index fields. The note-length handlers that write
                // the value back choose by FunctionCodingAlive instead.
                if (FunctionCodingIndex == -1 && MusicCodingAlive == -1) noteType = XMLDocument.CodingData[CardCodingMusicNoteSelectedIndex][3];
                else if (MusicCodingAlive != -1) noteType = XMLDocument.MusicData[CardCodingMusicNoteSelectedIndex][3];
                else if (FunctionCodingIndex != -1) noteType = XMLDocument.FunctionData[FunctionCodingIndex][CardCodingMusicNoteSelectedIndex][3];

                Stack_MusicNote.Visibility = Visibility.Visible;
                Stack_CardCodingReadWriteFile.Opacity = 0.4;

                Image_MusicNoteWhole.Source =
                    new BitmapImage(new Uri(Constants.CardCodingMusicNoteWhole));
                Image_MusicNoteHalf.Source = new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalf));
                Image_MusicNoteQuarter.Source =
                    new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarter));
                Image_MusicNoteEighth.Source =
                    new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighth));
                Image_MusicNoteSixteenth.Source =
                    new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenth));

                // Values 0, 1, 3, 5 and 7 colour the whole, half, quarter, eighth and sixteenth
                // images, which are the same values the note-length handlers store. Any other
                // value leaves every image plain.
                switch (noteType)
                {
                    case 0://Whole
                        Image_MusicNoteWhole.Source =
                            new BitmapImage(new Uri(Constants.CardCodingMusicNoteWholeColor));
                        break;
                    case 1://Half
                        Image_MusicNoteHalf.Source =
                            new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalfColor));
                        break;
                    case 3://Quarter
                        Image_MusicNoteQuarter.Source =
                            new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarterColor));
                        break;
                    case 5://Eighth
                        Image_MusicNoteEighth.Source =
                            new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighthColor));
                        break;
                    case 7://Sixteenth
                        Image_MusicNoteSixteenth.Source =
                            new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenthColor));
                        break;
                }

                // Clearing the selection enters the list's selection handler again, which returns
                // for an index below 0.
                ListBox_CardCodingCodingData.SelectedIndex = -1;
            }
            else if (CardCodingMusicNoteSelectedIndex != -1)
            {
                // Closing forgets the row, hides the panel and restores full opacity to the file
                // controls.
                CardCodingMusicNoteSelectedIndex = -1;
                ListBox_CardCodingCodingData.SelectedIndex = -1;

                Stack_MusicNote.Visibility = Visibility.Hidden;
                Stack_CardCodingReadWriteFile.Opacity = 1;
                ListBox_CardCodingCodingData.SelectedIndex = -1;
            }
        }
    }

    /// <summary>
    /// Finishes entering, or carries out leaving, a sub-sequence; the edit-card click handler
    /// builds the list first. A function goes from index set to alive on its first call, and back
    /// to the main program on its next. Music goes from stage 0 to 1, then back to -1. On leaving,
    /// the main list is rebuilt from CodingData and the edited sequence is handed to Commands.
    /// </summary>
    private async void DispatcherImageCardCodingEditCard(ushort CardType, int SelectedIndex)
    {
        if (Dispatcher.CheckAccess())
        {
            if (FunctionCodingIndex != -1 && MusicCodingAlive == -1)
            {
                if (!FunctionCodingAlive)
                {
                    // From here the function counts as alive: OnCardCodingEvent blinks the icon
                    // and the note-length handlers write to FunctionData.
                    FunctionCodingAlive = true;

                    if (FunctionCodingIndex == 0)
                        Image_CardCodingEditCard.Source =
                            new BitmapImage(new Uri(Constants.CardCodingEditCardIconF1));
                    else if (FunctionCodingIndex == 1)
                        Image_CardCodingEditCard.Source =
                            new BitmapImage(new Uri(Constants.CardCodingEditCardIconF2));

                    DispatcherImageCardCodingEditCardStart(true);
                }
                else
                {
                    // Type of the last list item, which is the function's closing card when the
                    // function was closed.
                    var cardType = XMLDocument.GetCardTypeDefault(XMLDocument.GetDataCollectionModelOidCode(
                        (XMLDocument.DataCollectionModel)
                        ListBox_CardCodingCodingData.Items[
                            ListBox_CardCodingCodingData.Items.Count - 1])).Item1;
                    
                    // A count of 1 is a function holding only its start card, as entering an empty
                    // function or deleting the closing card of an empty one leaves it. Such a
                    // function is dropped when its last item is not a function card.
                    if (cardType != Constants.CARD_FUNCTION && XMLDocument.FunctionDataCount[FunctionCodingIndex] <= 1)
                    {
                        XMLDocument.FunctionData[FunctionCodingIndex] = new ushort[200][];
                        XMLDocument.FunctionDataCount[FunctionCodingIndex] = 0;
                    }

                    // The palette, which may have been switched while inside the function, goes
                    // back to the current category's cards.
                    ListBox_CardCodingCardList.SelectedIndex = -1;
                    ListBox_CardCodingCardList.Items.Clear();

                    foreach (var link in Constants.FileCardCodingCategoryGroup[CardCodingCategorySelectedIndex])
                    {
                        ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
                        { Path = new Uri(link) });
                    }

                    ListBox_CardCodingCodingData.SelectedIndex = -1;
                    ListBox_CardCodingCodingData.Items.Clear();
                    // Each main row becomes its list item again. The add card is appended unless
                    // the program ends with the stop card.
                    for (var i = 0; i < XMLDocument.CodingDataCount; i++)
                    {
                        var model = XMLDocument.GetDataCollectionModelFile(XMLDocument.CodingData[i][0]);
                        ListBox_CardCodingCodingData.Items.Add(model);
                    }
                    if (XMLDocument.CodingData[XMLDocument.CodingDataCount - 1][0] != Constants.CARD_STOP)
                        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                        { Path = new Uri(Constants.CardCodingAddCard) });

                    // Until this await finishes, FunctionCodingIndex and FunctionCodingAlive still
                    // hold the function's values, so handlers that test them still see function
                    // mode.
                    if (XMLDocument.FunctionDataCount[FunctionCodingIndex] > 0)
                        await Commands.SetFunction((ushort)FunctionCodingIndex);

                    FunctionCodingAlive = false;
                    FunctionCodingIndex = -1;

                    DispatcherImageCardCodingEditCardStart(false);
                }
            }
            else if (MusicCodingAlive != -1 && FunctionCodingIndex == -1)
            {
                // The edit-card click sets stage 0 just before calling here, so entering music and
                // this setup step happen in the same click.
                if (MusicCodingAlive == 0)
                {
                    DispatcherImageCardCodingEditCardStart(true);

                    MusicCodingAlive = 1;

                    // While in music mode the palette is locked to the music category, and the
                    // category bar is disabled and dimmed.
                    ListBox_CardCodingCardList.SelectedIndex = -1;
                    ListBox_CardCodingCardList.Items.Clear();
                    foreach (var link in Constants.FileCardCodingCategoryMusic)
                    {
                        ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
                        { Path = new Uri(link) });
                    }
                    TextBoxTooltipDelegate(null);

                    DispatcherToChangeCategoryImageSource(2);
                    Stack_CardCodingCategory.IsEnabled = false;
                    Stack_CardCodingCategory.Opacity = 0.4;
                    Image_CardCodingEditCard.Source =
                        new BitmapImage(new Uri(Constants.CardCodingEditCardIconMusicCoding));
                }
                else
                {
                    Stack_CardCodingCategory.IsEnabled = true;
                    Stack_CardCodingCategory.Opacity = 1.0;

                    var cardType = XMLDocument.GetCardTypeDefault(XMLDocument.GetDataCollectionModelOidCode(
                        (XMLDocument.DataCollectionModel)
                        ListBox_CardCodingCodingData.Items[
                            ListBox_CardCodingCodingData.Items.Count - 1])).Item1;
                    // As with functions, a music sequence left at a count of 1, its sound card
                    // alone, and not closed by its sound card is discarded.
                    if (cardType != Constants.CARD_SOUND && XMLDocument.MusicDataCount <= 1)
                    {
                        XMLDocument.MusicData = new ushort[200][];
                        XMLDocument.MusicDataCount = 0;
                    }

                    ListBox_CardCodingCodingData.SelectedIndex = -1;
                    ListBox_CardCodingCodingData.Items.Clear();

                    // The start row is restored if missing, so the rebuild loop can read it.
                    if (XMLDocument.CodingData[0] == null) XMLDocument.CodingData[0] = [Constants.CARD_START, 0, 0, 0, 0];
                    for (int i = 0; i < XMLDocument.CodingDataCount; i++)
                    {
                        var model = XMLDocument.GetDataCollectionModelFile(XMLDocument.CodingData[i][0]);
                        ListBox_CardCodingCodingData.Items.Add(model);
                    }
                    if (XMLDocument.CodingData[XMLDocument.CodingDataCount - 1][0] != Constants.CARD_STOP)
                        ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                        { Path = new Uri(Constants.CardCodingAddCard) });

                    // Music mode ends before the await, unlike the function path, which clears its
                    // state after SetFunction.
                    MusicCodingAlive = -1;
                    DispatcherImageCardCodingEditCardStart(false);

                    if (XMLDocument.MusicDataCount > 0) await Commands.SetMusicNote();
                }
            }
        }
    }

    /// <summary>
    /// Enters a function or the music sequence from the selected card, or leaves the one being
    /// edited; DispatcherImageCardCodingEditCard finishes each change. In the main program, a card
    /// that is neither a function nor a sound card leaves everything as it is.
    /// </summary>
    private void Image_CardCodingEditCard_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // 正在編輯音符，不能切換分類按鈕
        if (CardCodingMusicNoteSelectedIndex != -1 || CardCodingDataInsertAtIndex != -1) return;

        var SelectedIndex = ListBox_CardCodingCodingData.SelectedIndex;
        // Inside a sub-sequence no selection is needed: the last item stands in, and its card type
        // is passed on so the mode is left.
        if (SelectedIndex == -1 && (FunctionCodingIndex != -1 || MusicCodingAlive != -1))
            SelectedIndex = ListBox_CardCodingCodingData.Items.Count - 1;
        if (SelectedIndex == -1) return;

        var oid = XMLDocument.GetDataCollectionModelOidCode((XMLDocument.DataCollectionModel)
            ListBox_CardCodingCodingData.Items[SelectedIndex]);
        var cardTypeDefault = XMLDocument.GetCardTypeDefault(oid);
        var cardType = cardTypeDefault.Item1;

        // Only a function-type card picked in the main program opens a function.
        if (FunctionCodingIndex == -1 && !FunctionCodingAlive && MusicCodingAlive == -1 &&
            cardType == Constants.CARD_FUNCTION)
        {
            ListBox_CardCodingCodingData.Items.Clear();
            // Index 0 when the clicked card's oid is CARD_FUNCTION1, otherwise 1.
            FunctionCodingIndex = oid == Constants.CARD_FUNCTION1 ? 0 : 1;

            // A function with no rows starts as its head card and the add card; otherwise its
            // stored rows are shown again.
            if (XMLDocument.FunctionDataCount[FunctionCodingIndex] == 0)
            {
                ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                    { Path = new Uri(Constants.CardCodingFunctionCard[FunctionCodingIndex]) });
                ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                { Path = new Uri(Constants.CardCodingAddCard) });

                // The first row holds the clicked card's oid. The count of 1 leaves out the
                // placeholder, as in the main program; the exit branch checks for it.
                XMLDocument.FunctionData[FunctionCodingIndex][0] = [oid, 0, 0, 0, 0];
                XMLDocument.FunctionDataCount[FunctionCodingIndex] = ListBox_CardCodingCodingData.Items.Count - 1;
            }
            else
            {
                // oid ends as the last stored row's oid, and the add card is appended only when
                // that row's type is not a function card. For example, a function stored as [head,
                // A, function card] is shown without an add card.
                for (var i = 0; i < XMLDocument.FunctionDataCount[FunctionCodingIndex]; i++)
                {
                    var model = XMLDocument.GetDataCollectionModelFile(XMLDocument.FunctionData[FunctionCodingIndex][i][0]);
                    ListBox_CardCodingCodingData.Items.Add(model);
                    oid = XMLDocument.GetDataCollectionModelOidCode(model);
                }
                cardTypeDefault = XMLDocument.GetCardTypeDefault(oid);
                cardType = cardTypeDefault.Item1;
                if (cardType != Constants.CARD_FUNCTION)
                    ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                    { Path = new Uri(Constants.CardCodingAddCard) });
            }
        }
        else if (!FunctionCodingAlive && MusicCodingAlive == -1 && cardType == Constants.CARD_SOUND)
        {
            ListBox_CardCodingCodingData.Items.Clear();
            MusicCodingAlive = 0;
            if (XMLDocument.MusicDataCount == 0)
            {
                ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                { Path = new Uri(Constants.CardCodingMusicCard) });
                ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                { Path = new Uri(Constants.CardCodingAddCard) });

                // Row 0 holds the sound card's own oid, and the count of 1 leaves out the add
                // card.
                XMLDocument.MusicData[0] = [oid, 0, 0, 0, 0];
                XMLDocument.MusicDataCount = ListBox_CardCodingCodingData.Items.Count - 1;
            }
            else
            {
                for (var i = 0; i < XMLDocument.MusicDataCount; i++)
                {
                    var model = XMLDocument.GetDataCollectionModelFile(XMLDocument.MusicData[i][0]);
                    ListBox_CardCodingCodingData.Items.Add(model);
                    oid = XMLDocument.GetDataCollectionModelOidCode(model);
                }
                cardTypeDefault = XMLDocument.GetCardTypeDefault(oid);
                cardType = cardTypeDefault.Item1;
                if (cardType != Constants.CARD_SOUND)
                    ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                    { Path = new Uri(Constants.CardCodingAddCard) });
            }
        }

        // 編輯功能或編輯音樂
        DispatcherImageCardCodingEditCard(cardType, SelectedIndex);

        // Null hides the tooltip if it is showing.
        TextBoxTooltipDelegate(null);
    }

    /// <summary>
    /// Stores 0, the whole-note value, in field 3 of the open row, colours the whole-note image and
    /// closes the panel. The row is CardCodingMusicNoteSelectedIndex in MusicData in music mode, in
    /// FunctionData while a function is alive, and otherwise in CodingData. The four handlers below
    /// differ only in the image and the value.
    /// </summary>
    private void Image_MusicNoteWhole_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            Image_MusicNoteWhole.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteWholeColor));
            Image_MusicNoteHalf.Source = new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalf));
            Image_MusicNoteQuarter.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarter));
            Image_MusicNoteEighth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighth));
            Image_MusicNoteSixteenth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenth));
            if (MusicCodingAlive != -1)
                XMLDocument.MusicData[CardCodingMusicNoteSelectedIndex][3] = 0;
            else if (FunctionCodingAlive)
                XMLDocument.FunctionData[FunctionCodingIndex][CardCodingMusicNoteSelectedIndex][3] = 0;
            else
                XMLDocument.CodingData[CardCodingMusicNoteSelectedIndex][3] = 0;

            // The panel is open here, so this call closes it and forgets the stored row.
            DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);
        }
    }

    /// <summary>
    /// Stores 1, the half-note value, in the open row and closes the panel.
    /// </summary>
    private void Image_MusicNoteHalf_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            Image_MusicNoteWhole.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteWhole));
            Image_MusicNoteHalf.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalfColor));
            Image_MusicNoteQuarter.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarter));
            Image_MusicNoteEighth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighth));
            Image_MusicNoteSixteenth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenth));

            if (MusicCodingAlive != -1)
                XMLDocument.MusicData[CardCodingMusicNoteSelectedIndex][3] = 1;
            else if (FunctionCodingAlive)
                XMLDocument.FunctionData[FunctionCodingIndex][CardCodingMusicNoteSelectedIndex][3] = 1;
            else
                XMLDocument.CodingData[CardCodingMusicNoteSelectedIndex][3] = 1;

            DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);
        }
    }

    /// <summary>
    /// Stores 3, the quarter-note value, in the open row and closes the panel.
    /// </summary>
    private void Image_MusicNoteQuarter_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            Image_MusicNoteWhole.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteWhole));
            Image_MusicNoteHalf.Source = new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalf));
            Image_MusicNoteQuarter.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarterColor));
            Image_MusicNoteEighth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighth));
            Image_MusicNoteSixteenth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenth));

            if (MusicCodingAlive != -1)
                XMLDocument.MusicData[CardCodingMusicNoteSelectedIndex][3] = 3;
            else if (FunctionCodingAlive)
                XMLDocument.FunctionData[FunctionCodingIndex][CardCodingMusicNoteSelectedIndex][3] = 3;
            else
                XMLDocument.CodingData[CardCodingMusicNoteSelectedIndex][3] = 3;

            DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);
        }
    }

    /// <summary>
    /// Stores 5, the eighth-note value, in the open row and closes the panel.
    /// </summary>
    private void Image_MusicNoteEighth_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            Image_MusicNoteWhole.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteWhole));
            Image_MusicNoteHalf.Source = new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalf));
            Image_MusicNoteQuarter.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarter));
            Image_MusicNoteEighth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighthColor));
            Image_MusicNoteSixteenth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenth));

            if (MusicCodingAlive != -1)
                XMLDocument.MusicData[CardCodingMusicNoteSelectedIndex][3] = 5;
            else if (FunctionCodingAlive)
                XMLDocument.FunctionData[FunctionCodingIndex][CardCodingMusicNoteSelectedIndex][3] = 5;
            else
                XMLDocument.CodingData[CardCodingMusicNoteSelectedIndex][3] = 5;

            DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);
        }
    }

    /// <summary>
    /// Stores 7, the sixteenth-note value, in the open row and closes the panel.
    /// </summary>
    private void Image_MusicNoteSixteenth_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            Image_MusicNoteWhole.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteWhole));
            Image_MusicNoteHalf.Source = new BitmapImage(new Uri(Constants.CardCodingMusicNoteHalf));
            Image_MusicNoteQuarter.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteQuarter));
            Image_MusicNoteEighth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteEighth));
            Image_MusicNoteSixteenth.Source =
                new BitmapImage(new Uri(Constants.CardCodingMusicNoteSixteenthColor));

            if (MusicCodingAlive != -1)
                XMLDocument.MusicData[CardCodingMusicNoteSelectedIndex][3] = 7;
            else if (FunctionCodingAlive)
                XMLDocument.FunctionData[FunctionCodingIndex][CardCodingMusicNoteSelectedIndex][3] = 7;
            else
                XMLDocument.CodingData[CardCodingMusicNoteSelectedIndex][3] = 7;

            DispatcherImageCardCodingEditMusicNote(Constants.CARD_MUSICNOTE);
        }
    }

    /// <summary>
    /// Moves the category highlight: the old category's image goes back to plain, the new one takes
    /// its coloured image, and the new index is stored. Example: going from 1 to 3 turns Motion
    /// plain and Number coloured. An index outside 0 to 4 changes no image but is still stored.
    /// </summary>
    private void DispatcherToChangeCategoryImageSource(int NewCategoryIndex)
    {
        if (Dispatcher.CheckAccess())
        {
            switch (CardCodingCategorySelectedIndex)
            {
                case 0:
                    Image_CardCodingCategoryDefault.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[CardCodingCategorySelectedIndex]));
                    break;
                case 1:
                    Image_CardCodingCategoryMotion.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[CardCodingCategorySelectedIndex]));
                    break;
                case 2:
                    Image_CardCodingCategoryMusic.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[CardCodingCategorySelectedIndex]));
                    break;
                case 3:
                    Image_CardCodingCategoryNumber.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[CardCodingCategorySelectedIndex]));
                    break;
                case 4:
                    Image_CardCodingCategoryTool.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImage[CardCodingCategorySelectedIndex]));
                    break;
            }

            switch (NewCategoryIndex)
            {
                case 0:
                    Image_CardCodingCategoryDefault.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImageColor[NewCategoryIndex]));
                    break;
                case 1:
                    Image_CardCodingCategoryMotion.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImageColor[NewCategoryIndex]));
                    break;
                case 2:
                    Image_CardCodingCategoryMusic.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImageColor[NewCategoryIndex]));
                    break;
                case 3:
                    Image_CardCodingCategoryNumber.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImageColor[NewCategoryIndex]));
                    break;
                case 4:
                    Image_CardCodingCategoryTool.Source =
                        new BitmapImage(new Uri(Constants.CardCodingCategoryGroupImageColor[NewCategoryIndex]));
                    break;
            }

            CardCodingCategorySelectedIndex = NewCategoryIndex;
        }
    }

    /// <summary>
    /// Loads the default category's cards into the palette. The selection is cleared first, and the
    /// palette handler returns at once for that change. The four category handlers below do the
    /// same for their own lists and indices.
    /// </summary>
    private void Image_CardCodingCategoryDefault_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ListBox_CardCodingCardList.SelectedIndex = -1;
        ListBox_CardCodingCardList.Items.Clear();

        foreach (var link in Constants.FileCardCodingCategoryDefault)
        {
            ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
            { Path = new Uri(link) });
        }
        TextBoxTooltipDelegate(null);

        DispatcherToChangeCategoryImageSource(0);
    }

    /// <summary>
    /// Motion category, index 1.
    /// </summary>
    private void Image_CardCodingCategoryMotion_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ListBox_CardCodingCardList.SelectedIndex = -1;
        ListBox_CardCodingCardList.Items.Clear();

        foreach (var link in Constants.FileCardCodingCategoryMotion)
        {
            ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
            { Path = new Uri(link) });
        }
        TextBoxTooltipDelegate(null);

        DispatcherToChangeCategoryImageSource(1);
    }

    /// <summary>
    /// Music category, index 2; this is the palette that music mode locks in.
    /// </summary>
    private void Image_CardCodingCategoryMusic_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ListBox_CardCodingCardList.SelectedIndex = -1;
        ListBox_CardCodingCardList.Items.Clear();

        foreach (var link in Constants.FileCardCodingCategoryMusic)
        {
            ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
            { Path = new Uri(link) });
        }
        TextBoxTooltipDelegate(null);

        DispatcherToChangeCategoryImageSource(2);
    }

    /// <summary>
    /// Number category, index 3.
    /// </summary>
    private void Image_CardCodingCategoryNumber_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ListBox_CardCodingCardList.SelectedIndex = -1;
        ListBox_CardCodingCardList.Items.Clear();

        foreach (var link in Constants.FileCardCodingCategoryNumber)
        {
            ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
            { Path = new Uri(link) });
        }
        TextBoxTooltipDelegate(null);

        DispatcherToChangeCategoryImageSource(3);
    }

    /// <summary>
    /// Tool category, index 4.
    /// </summary>
    private void Image_CardCodingCategoryTool_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ListBox_CardCodingCardList.SelectedIndex = -1;
        ListBox_CardCodingCardList.Items.Clear();

        foreach (var link in Constants.FileCardCodingCategoryTool)
        {
            ListBox_CardCodingCardList.Items.Add(new XMLDocument.DataCollectionModel
            { Path = new Uri(link) });
        }
        TextBoxTooltipDelegate(null);

        DispatcherToChangeCategoryImageSource(4);
    }

    /// <summary>
    /// Refused while a sub-sequence or the note panel is being edited, or when the program has
    /// fewer than two rows. A failure is shown in a message box.
    /// </summary>
    private void Image_CardCodingSave_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (FunctionCodingAlive || MusicCodingAlive != -1 || CardCodingMusicNoteSelectedIndex != -1 ||
            XMLDocument.CodingDataCount < 2) return;

        var dialog = new Microsoft.Win32.SaveFileDialog();
        dialog.Filter = "Text (XML Document) (*.xml)|*.xml";
        dialog.FilterIndex = 1;
        dialog.RestoreDirectory = true;
        dialog.Title = "Save a MELDEVIK Programmer File";
        // The suggested name carries the time of saving, so repeated saves do not propose the same
        // file.
        dialog.FileName = "MELDEVIK Card Coding " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".xml";

        if (dialog.ShowDialog() == true)
            try
            {
                // The chosen path goes first, then the name of the last opened file, which is null
                // when no file has been opened.
                string[] FileNames = [dialog.FileName, ReadFileName];

                // CodingStartTime can be null after clear-all or before any card was added; it is
                // passed as it stands.
                XMLDocument.SaveCardCodingXmlDocument("Card Coding", FileNames, CodingStartTime);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, dialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
    }

    /// <summary>
    /// Loads a program from XML. It is refused in a sub-sequence, with the note panel open or
    /// during an insert. After a successful read, a main program whose first row is the start card
    /// is shown again. The two functions and the music sequence are handed to Commands when a
    /// serial number is known, and Play is set from the last card.
    /// </summary>
    private async void Image_CardCodingOpen_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (FunctionCodingAlive || MusicCodingAlive != -1 || CardCodingMusicNoteSelectedIndex != -1 ||
            CardCodingDataInsertAtIndex != -1) return;

        var openFileDialog = new Microsoft.Win32.OpenFileDialog();
        openFileDialog.Filter = "Text (XML Document) (*.xml)|*.xml";
        openFileDialog.FilterIndex = 1;
        openFileDialog.RestoreDirectory = true;
        openFileDialog.Title = "Open a MELDEVIK Programmer File";
        openFileDialog.FileName = "";

        if (openFileDialog.ShowDialog() == true)
        {
            try
            {
                if (XMLDocument.ReadCardCodingXmlDocument("Card Coding",
                        openFileDialog.FileName))
                {
                    static bool isStartEndCardValid(ushort cardCode, ushort requiredCode)
                    {
                        return cardCode == requiredCode;
                    }

                    static bool isDataValid((ushort[][] data, int dataCount)card)
                    {
                        // Valid means at least one row, with the start card in row 0.
                        return card.dataCount > 0 && card.data[0][0] == Constants.CARD_START;
                    }

                    static void clearAndReinitializeUI(ListBox list)
                    {
                        list.Items.Clear();
                        list.SelectedIndex = -1;
                    }

                    static int processData(ListBox listBox, ushort[][] data, int dataCount)
                    {
                        var rows = 0;
                        for (var i = 0; i < dataCount; i++)
                        {
                            // Rows with no known card image are skipped in the list and dropped
                            // from the data, so list and data indexes stay the same. The rows
                            // kept are counted.
                            var path = Commands.GetCardFilePath(data[i][0]);
                            if (path != null)
                            {
                                var item = new XMLDocument.DataCollectionModel { Path = new Uri(path) };
                                listBox.Items.Add(item);
                                // Example: rows [start, X, A], where X has no image path, give the
                                // list [start, A]. Rows 0 and 1 then hold start and A, and 2 is
                                // returned; the old row 2 stays but lies beyond the count.
                                data[rows++] = data[i];
                            }
                        }
                        return rows;
                    }

                    // index is 0 or 1, choosing both the function's array and the card that must
                    // close it.
                    async Task processFunctionCodesAsync(
                        (ushort[][][] data, int[] dataCount)functionData, int index)
                    {
                        if (functionData.dataCount[index] > 0)
                        {
                            var lastCode = functionData.data[index][functionData.dataCount[index] - 1][0];

                            // A function is sent only when it ends with its own card (function 1
                            // for 0, function 2 for 1) and a serial number is known.
                            if (isStartEndCardValid(lastCode, requiredCode: index == 0 ?
                                    Constants.CARD_FUNCTION1 : Constants.CARD_FUNCTION2) &&
                                    BluetoothLEClass.SerialNumber != null)
                            {
                                await Commands.SetFunction((ushort)index);
                            }
                        }
                    }

                    async Task processMusicNotesAsync()
                    {
                        if (XMLDocument.MusicDataCount > 0 && BluetoothLEClass.SerialNumber != null)
                        {
                            await Commands.SetMusicNote();
                        }
                    }

                    // Runs after any successful read, even when the start-card check fails and the
                    // list is left as it was.
                    void updateFileDetails(string filePath)
                    {
                        ReadFileName = Path.GetFileName(filePath);
                        CodingStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    if (isDataValid((XMLDocument.CodingData, XMLDocument.CodingDataCount)))
                    {
                        clearAndReinitializeUI(ListBox_CardCodingCodingData);
                        
                        XMLDocument.CodingDataCount = processData(ListBox_CardCodingCodingData, XMLDocument.CodingData, XMLDocument.CodingDataCount);
                        
                        // Functions 0 and 1 are sent one after the other, each awaited before the
                        // next, and the music sequence after them.
                        for (var i = 0; i < 2; i++)
                        {
                            await processFunctionCodesAsync(
                                (XMLDocument.FunctionData, XMLDocument.FunctionDataCount), i);
                        }
                        
                        await processMusicNotesAsync();

                        // Read after compaction, so this is the last card actually shown.
                        var lastCardCode = XMLDocument.CodingData[XMLDocument.CodingDataCount - 1][0];
                        // An open program gets the add card and a gray Play; a program closed by a
                        // stop card makes Play ready, but only when a serial number is known.
                        if (lastCardCode != Constants.CARD_STOP)
                        {
                            ListBox_CardCodingCodingData.Items.Add(new XMLDocument.DataCollectionModel
                            { Path = new Uri(Constants.CardCodingAddCard) });
                            ButtonContentUpdateDelegate(
                                XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"),
                                Colors.DarkGray, Visibility.Visible, Visibility.Hidden);
                        }
                        else if (BluetoothLEClass.SerialNumber != null)
                        {
                            ButtonContentUpdateDelegate(
                                XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"),
                                Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
                        }

                        ListBox_CardCodingCodingData.SelectedIndex = -1;
                    }

                    updateFileDetails(openFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the read or from an awaited device command, ends in a
                // message box titled like the dialog.
                MessageBox.Show(ex.Message, openFileDialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
    
    /// <summary>
    /// Exports the main program as a Python file. Unlike save, it is not held back by the row count
    /// or by a pending insert. On success the Python icon switches to its coloured image.
    /// </summary>
    private void Image_CardCodingPython_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (FunctionCodingAlive || MusicCodingAlive != -1 || CardCodingMusicNoteSelectedIndex != -1) return;

        var dialog = new Microsoft.Win32.SaveFileDialog();
        dialog.Filter = "Python (*.py)|*.py";
        dialog.FilterIndex = 1;
        dialog.RestoreDirectory = true;
        dialog.Title = "Save a Python File";
        dialog.FileName = "MELDEVIK Card Coding " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".py";

        if (dialog.ShowDialog() == true)
            try
            {
                // An exception here skips the icon change and goes to the message box.
                XMLDocument.SaveCardCodingToPythonFile("CardCoding", dialog.FileName);

                if (Dispatcher.CheckAccess())
                    Image_CardCodingPython.Source =
                        new BitmapImage(new Uri(Constants.CardCodingPythonColor));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, dialog.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
    }

    /// <summary>
    /// Play works from the button's colour: blue sends the program and turns violet, violet pauses
    /// and turns blue again, and gray does nothing. It is refused in a sub-sequence or with the
    /// note panel open.
    /// </summary>
    private async void Button_CardCodingPlay_Click(object sender, RoutedEventArgs e)
    {
        if (FunctionCodingAlive || MusicCodingAlive != -1 || CardCodingMusicNoteSelectedIndex != -1) return;

        var brush = (SolidColorBrush)Button_CardCodingPlay.Background;

        if (brush.Color == Brushes.DeepSkyBlue.Color) // 執行命令
        {
            // Without a serial number nothing is sent, and a waiting message shows in the tooltip
            // instead.
            if (BluetoothLEClass.SerialNumber != null)
            {
                // The notification handler is added once. It turns Play blue again when the device
                // reports a stop card.
                if (!RegisteredOnReadCharacteristicValueChanged)
                {
                    RegisteredOnReadCharacteristicValueChanged = true;
                    BluetoothLEClass.ReadCharacteristic.ValueChanged += OnReadCharacteristicValueChanged;
                }
                // The button changes only when SetCoding reports success, so a failed send leaves
                // it blue.
                if (await Commands.SetCoding())
                    ButtonContentUpdateDelegate(XMLDocument.GetXmlString(
                            XMLDocument.XmlLanguageDocument, "name", "Button_Stop"),
                        Colors.BlueViolet, Visibility.Hidden, Visibility.Visible);
            }
            else
            {
                var text = XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name",
                    "ToolTip_WaitForRegistering");
                TextBoxTooltipDelegate(text);
            }
        }
        else if (brush.Color == Brushes.BlueViolet.Color) // 停止執行
        {
            // Likewise, the button only turns blue again when the pause is reported as sent.
            if (await Commands.SetPause())
                ButtonContentUpdateDelegate(
                    XMLDocument.GetXmlString(XMLDocument.XmlLanguageDocument, "name", "Button_Play"),
                    Colors.DeepSkyBlue, Visibility.Visible, Visibility.Hidden);
        }
    }
}
