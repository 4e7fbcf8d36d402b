/*
 * Holds the robot program data of four activities, namely card coding with its sound list and two
 * function lists, music, drawing and button coding, in shared static tables of up to 200 rows,
 * each row a card code followed by four parameter fields. The Read methods load an XML file of
 * flat Activity elements, accept it only if its Name entry matches the expected activity, turn
 * each data element into a row with ParseAttributeValue and then commit the rows to the tables.
 * The Save methods go the other way: GetAttributeValue uses GetCardTypeDefault to classify each
 * row's code, picks the attribute names and recombines byte pairs into whole values before they
 * are written. The Python exporters print the same tables as a script that sends a header and the
 * rows to the robot over Bluetooth. Two helpers map between card file names and the number after
 * their first hyphen. Because all state is static, whatever a Read call commits is what later
 * saves and exports write.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace GarriNor
{
    /// <summary>
    /// Every member is static, so the tables below are process-wide state: the Read methods fill
    /// them, and the Save and Python export methods read them, so a load changes what every later
    /// save or export produces.
    /// </summary>
    internal class XMLDocument
    {
        /// <summary>
        /// Wraps a single Uri for a card file; GetDataCollectionModelFile builds one from a
        /// matching path and GetDataCollectionModelOidCode reads the code back out of its file
        /// name.
        /// </summary>
        public class DataCollectionModel
        {
            /// <summary>
            /// Only the last segment of this Uri matters to the code lookup, because
            /// GetDataCollectionModelOidCode reduces it to a file name before parsing.
            /// </summary>
            public Uri Path { get; set; }
        }

        #region "Data Collection"
        public static XDocument XmlLanguageDocument = new XDocument();

        /// <summary>
        /// Each row is a five-element array as built by ParseAttributeValue: index 0 is the card
        /// code and indexes 1 to 4 are parameter fields. Only rows below CodingDataCount are
        /// meaningful; rows past it are null after a load.
        /// </summary>
        public static ushort[][] CodingData = new ushort[200][];        // Maximum number of card coding data = 200
        /// <summary>
        /// Number of valid leading rows in CodingData; the card reader sets it together with the
        /// table, and the card save and Python export loop up to it.
        /// </summary>
        public static int CodingDataCount = 0;
        /// <summary>
        /// Both the card activity's Sound entries and the music activity's Music entries are loaded
        /// into this one table, so reading either kind of file replaces rows the other kind put
        /// here.
        /// </summary>
        public static ushort[][] MusicData = new ushort[200][];         // Maximum number of music data = 200
        /// <summary>
        /// Count of valid leading rows in MusicData; zero makes the card and music saves leave out
        /// every music entry.
        /// </summary>
        public static int MusicDataCount = 0;
        /// <summary>
        /// Index 0 holds rows read from Function1 attributes and index 1 rows from Function2; each
        /// inner table is replaced independently, and only when the file has entries for it.
        /// </summary>
        public static ushort[][][] FunctionData = new ushort[2][][] { new ushort[200][], new ushort[200][] };    // Maximum two functions with coding data = 200
        /// <summary>
        /// Row counts for the two FunctionData tables, matched by index; a zero count makes the
        /// card save skip that function completely.
        /// </summary>
        public static int[] FunctionDataCount = new int[2];
        /// <summary>
        /// Filled only by ReadDrawingXmlDocument from Drawing attributes, and read by the drawing
        /// save and drawing export.
        /// </summary>
        public static ushort[][] DrawingData = new ushort[200][];       // Maximum number of drawing data = 200
        public static int DrawingDataCount = 0;
        /// <summary>
        /// Read from Coding attributes just like CodingData, but from a button activity file, so
        /// the two tables share an XML attribute name yet stay separate in memory.
        /// </summary>
        public static ushort[][] ButtonCodingData = new ushort[200][];  // Maximum number of button coding datab = 200
        public static int ButtonCodingDataCount = 0;
        #endregion

        /// <summary>
        /// Returns the OidCode of a card file/card image/card visual
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static ushort GetDataCollectionModelOidCode(DataCollectionModel file)
        {
            // The file name is taken from the Uri before the try block, so a null model or a null
            // Path throws to the caller rather than returning zero.
            string name = Path.GetFileName(file.Path.ToString());
            // Every failure below is swallowed and ends at the zero return: a name with no hyphen
            // makes index 1 out of range, and text that is not a whole number or is above 65535
            // makes ushort.Parse throw.
            try
            {
                // Only the piece between the first and second hyphen is parsed. For example
                // "card-4005" gives 4005 and "a-12-b" gives 12, while "card-4005.png" fails to
                // parse because the extension stays attached to the number.
                if (name.Split("-")[1] != null)   // Parse the value after the hyphen
                {
                    ushort OidCode = ushort.Parse(name.Split("-")[1]);
                    // A parsed zero falls through to the same zero return as a failure, so a
                    // caller cannot tell the two apart.
                    if (OidCode > 0)
                        return OidCode;
                }
            }
            catch (Exception) { }
            return 0; // Return zero not a valid code
        }

        /// <summary>
        /// Returns the DataCollectionModel (Uri)
        /// </summary>
        /// <param name="OidCode"></param>
        /// <returns></returns>
        public static DataCollectionModel GetDataCollectionModelFile(ushort OidCode)
        {
            // Walks the card file list in order and returns the first entry whose file name has
            // OidCode after its first hyphen, so when codes are duplicated the earliest path wins.
            foreach (string filePathItem in Constants.FileCardCodingCardList)
            {
                string fileName = Path.GetFileName(filePathItem);
                // Path.GetFileName returns null only for a null input, so this check skips null
                // entries in the list.
                if (fileName != null)
                {
                    // Entries with no hyphen, with non-numeric text, or with a path that the Uri
                    // constructor rejects throw inside this block and are skipped, and the search
                    // moves on to the next entry.
                    try
                    {
                        if (fileName.Split("-")[1] != null)   // Parse the value after the hyphen
                        {                           
                            if (ushort.Parse(fileName.Split("-")[1]) == OidCode)
                            {
                                // The Uri constructor needs an absolute path here; a relative
                                // entry throws and is passed over by the catch below, even when
                                // its code matches.
                                return new DataCollectionModel() { Path = new Uri(filePathItem) };
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // Null means that no entry matched, which includes the case of an empty list.
            return null;
        }

        /// <summary>
        /// Although the parameter names suggest otherwise, attName selects elements by element
        /// name, and text is compared with the name of each element's first attribute. The value of
        /// the first match in document order is returned. The Read methods use this to find the
        /// Name entry that the Save methods write as the first Activity element.
        /// </summary>
        public static string GetXmlString(XDocument xDocument, string attName, string text)
        {
            foreach (XElement item in xDocument.Descendants(attName))
            {
                // Elements with no attributes are skipped. Attributes after the first are never
                // looked at, so a Name written as a second attribute would not be found.
                if (item.FirstAttribute != null)
                {
                    // The string is turned into an XName through the implicit conversion, so it
                    // matches only an attribute name with no namespace.
                    if (item.FirstAttribute.Name == text)
                        return item.FirstAttribute.Value;
                }
            }
            // A null result lets the Read methods reject a file that has no Name entry.
            return null;
        }

        /// <summary>
        /// Builds one five-element row from an Activity element: index 0 takes the value of the
        /// attribute named by the caller, and indexes 1 to 4 take the parameter attributes. The
        /// checks run in a fixed order and later ones overwrite earlier ones, so this order decides
        /// the result when attributes claim the same field.
        /// </summary>
        public static ushort[] ParseAttributeValue(XElement item, string attribute)
        {
            // Fields with no matching attribute stay zero, so an element that carries only the
            // code attribute yields {code, 0, 0, 0, 0}.
            ushort[] data = new ushort[5];
            XAttribute attribute2;
            attribute2 = item.Attribute(attribute);
            // No ushort.Parse call in this method is guarded; a non-numeric or out-of-range value
            // throws and passes through the Read method to its caller before any shared table has
            // changed.
            if (attribute2 != null)
                data[0] = ushort.Parse(attribute2.Value);
            // Attribute and Value bring no data into the row: their presence only clears fields 1
            // and 2, or 3 and 4, and attributes checked later can still fill those fields.
            attribute2 = item.Attribute("Attribute");
            if (attribute2 != null)
            {
                ushort wAtt = ushort.Parse(attribute2.Value);
                data[1] = 0;
                data[2] = 0;
            }
            attribute2 = item.Attribute("Value");
            if (attribute2 != null)
            {
                ushort wVal = ushort.Parse(attribute2.Value);
                data[3] = 0;
                data[4] = 0;
            }
            // StepRate is split high byte first over fields 1 and 2; for example 300 is 0x012C,
            // which gives data[1] = 1 and data[2] = 44, and GetAttributeValue recombines that as
            // (1 << 8) | 44 = 300.
            attribute2 = item.Attribute("StepRate");
            if (attribute2 != null)
            {
                ushort sr = ushort.Parse(attribute2.Value);
                data[1] = (byte)((sr >> 8)&0xff);
                data[2] = (byte)(sr & 0xff);
            }
            // Distance is split over fields 3 and 4 in the same high-then-low order; a value of 90
            // gives data[3] = 0 and data[4] = 90.
            attribute2 = item.Attribute("Distance");
            if (attribute2 != null)
            {
                ushort dis = ushort.Parse(attribute2.Value);
                data[3] = (byte)((dis >> 8) & 0xff);
                data[4] = (byte)(dis & 0xff);
            }
            // Angle uses the same fields 3 and 4 as Distance and is checked after it, so when an
            // element carries both attributes, Angle wins.
            attribute2 = item.Attribute("Angle");
            if (attribute2 != null)
            {
                ushort angle = ushort.Parse(attribute2.Value);
                data[3] = (byte)((angle >> 8) & 0xff);
                data[4] = (byte)(angle & 0xff);
            }
            // The music attributes store whole values, one per field, without splitting them into
            // bytes; they are checked last, so they override StepRate, Distance or Angle when both
            // appear.
            attribute2 = item.Attribute("Instrument");
            if (attribute2 != null)
            {
                ushort wInstrument = ushort.Parse(attribute2.Value);
                data[1] = wInstrument;
            }
            attribute2 = item.Attribute("Key");
            if (attribute2 != null)
            {
                ushort wKey = ushort.Parse(attribute2.Value);
                data[2] = wKey;
            }
            // Note and Tempo are checked after Value, so they refill fields 3 and 4 even when a
            // Value attribute has just cleared them.
            attribute2 = item.Attribute("Note");
            if (attribute2 != null)
            {
                ushort wNote = ushort.Parse(attribute2.Value);
                data[3] = wNote;
            }
            attribute2 = item.Attribute("Tempo");
            if (attribute2 != null)
            {
                ushort wTempo = ushort.Parse(attribute2.Value);
                data[4] = wTempo;
            }
            return (data);
        }

        #region "XML Coding Documents"
        /// <summary>
        /// Read card configuration and update the data collection
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool ReadCardCodingXmlDocument(string ActivityName, string file)
        {
            // XDocument.Load throws for a missing file or malformed XML; nothing here catches the
            // exception, so the caller receives it and the shared tables stay as they were.
            XDocument xDocument = XDocument.Load(file);
            if (xDocument != null)
            {
                // The Name check is an exact, case-sensitive comparison; a file saved for another
                // activity is refused with false before any data is parsed.
                string name = GetXmlString(xDocument, "Activity", "Name");
                if (name == null || name != ActivityName)
                    return false;   
                // Rows are gathered in local tables and copied into the shared ones only after
                // every parse has succeeded, so a failing file leaves the earlier data intact. A
                // 201st matching element overruns this 200-row array and throws
                // IndexOutOfRangeException.
                ushort[][] codingData = new ushort[200][];
                ushort codingDataCount = 0;
                // All Activity elements are scanned in document order; metadata entries such as
                // CodingData have other attribute names, so the Coding test does not match them.
                foreach (XElement item in xDocument.Descendants("Activity"))
                {
                    if (item.Attribute("Coding") != null)
                    {   // Get the coding data attributes, see "Code.cs" in "Coding" folder
                        codingData[codingDataCount++] = ParseAttributeValue(item, "Coding");
                    }
                }

                // Sound entries are the music rows that SaveCardCodingXmlDocument writes for this
                // activity, and they are collected in document order like the coding rows.
                ushort[][] musicData = new ushort[200][];
                ushort musicDataCount = 0;
                foreach (XElement item in xDocument.Descendants("Activity"))
                {
                    if (item.Attribute("Sound") != null)
                    {   // Get the sound data attributes
                        musicData[musicDataCount++] = ParseAttributeValue(item, "Sound");
                    }
                }

                ushort[][][] functionData = new ushort[2][][];
                functionData[0] = new ushort[200][];
                functionData[1] = new ushort[200][];
                ushort[] functionDataCount = new ushort[2] { 0, 0 };
                // The document is scanned once per function, looking for Function1 on the first
                // pass and Function2 on the second, so each function list keeps its own document
                // order.
                for (int i = 0; i < 2; i++)
                {
                    foreach (XElement item in xDocument.Descendants("Activity"))
                    {   // Get the function data for function 1 and function 2
                        string name1 = "Function" + (i + 1).ToString();
                        if (item.Attribute(name1) != null)
                        {   // Get the function data attributes
                            functionData[i][functionDataCount[i]++] = ParseAttributeValue(item, name1);
                        }
                    }
                }

                // Success depends only on the coding list: with no Coding entries the method
                // returns false and no shared table changes, even if the file had sound or
                // function entries.
                if (codingDataCount > 0)    // At least on coding data must exist in the file
                {
                    // A fresh array takes the place of the old one, so rows past the new count are
                    // null rather than left over from an earlier load.
                    CodingData = new ushort[200][];
                    CodingDataCount = codingDataCount;
                    Array.Copy(codingData, 0, CodingData, 0, codingDataCount);
                    // The sound and function tables are replaced only when the file has entries
                    // for them; otherwise they keep what was there before, and later saves and
                    // exports still see those rows.
                    if (musicDataCount > 0)
                    {
                        MusicData = new ushort[200][];
                        MusicDataCount = musicDataCount;
                        Array.Copy(musicData, 0, MusicData, 0, musicDataCount);
                    }
                    for (int i=0; i<2; i++)
                    {
                        if (functionDataCount[i] > 0)
                        {
                            FunctionData[i] = new ushort[200][];
                            FunctionDataCount[i] = functionDataCount[i];
                            Array.Copy(functionData[i], 0, FunctionData[i], 0, functionDataCount[i]);
                        }
                    }
                    return true;
                } 
                else return false;
            }
            return false;
        }

        /// <summary>
        /// Read music card configuration and update the data collection
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool ReadMusicCodingXmlDocument(string ActivityName, string file)
        {
            // Uses the same load and Name check as the card reader, and load or parse exceptions
            // reach the caller in the same way.
            XDocument xDocument = XDocument.Load(file);
            if (xDocument != null)
            {
                string name = GetXmlString(xDocument, "Activity", "Name");
                if (name == null || name != ActivityName)
                    return false;
                ushort[][] musicData = new ushort[200][];
                ushort musicDataCount = 0;
                // Only Music attributes are collected here; the Sound entries written by the card
                // save are not read by this method.
                foreach (XElement item in xDocument.Descendants("Activity"))
                {   // Get the music data attributes, see "Code.cs" in "Music" folder
                    if (item.Attribute("Music") != null)
                    {
                        musicData[musicDataCount++] = ParseAttributeValue(item, "Music");
                    }
                }

                // Unlike the other readers, this method returns true even for a file with no Music
                // entries, and the shared music table then keeps its earlier rows and count.
                if (musicDataCount > 0)
                {
                    MusicData = new ushort[200][];
                    MusicDataCount = musicDataCount;
                    Array.Copy(musicData, 0, MusicData, 0, musicDataCount);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read drawing card configuration and update the data collection
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool ReadDrawingXmlDocument(string ActivityName, string file)
        {
            // Loads a drawing file with the same Name check and exception behaviour as the other
            // readers.
            XDocument xDocument = XDocument.Load(file);
            if (xDocument != null)
            {
                string name = GetXmlString(xDocument, "Activity", "Name");
                if (name == null || name != ActivityName)
                    return false;

                // The same 200-row limit and the same collect-then-commit order as the card reader
                // apply here.
                ushort[][] drawingData = new ushort[200][];
                ushort drawingDataCount = 0;
                foreach (XElement item in xDocument.Descendants("Activity"))
                {   // Get the drawing data attributes, see "Code.cs" in "Drawing" folder
                    if (item.Attribute("Drawing") != null)
                    {
                        drawingData[drawingDataCount++] = ParseAttributeValue(item, "Drawing");
                    }
                }

                if (drawingDataCount > 0)   // A least one codng block must exist.
                {
                    // The table and its count are replaced together, so the save and export loops
                    // never see a count that does not match the rows; with no Drawing entries
                    // neither one changes.
                    DrawingData = new ushort[200][];
                    DrawingDataCount = drawingDataCount;
                    Array.Copy(drawingData, 0, DrawingData, 0, drawingDataCount);
                    return true;
                }
                else return false;
            }
            return false;
        }

        /// <summary>
        /// Read button card configuration and update the data collection
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool ReadButtonCodingXmlDocument(string ActivityName, string file)
        {
            // Loads a button file with the same Name check and exception behaviour as the other
            // readers.
            XDocument xDocument = XDocument.Load(file);
            if (xDocument != null)
            {
                string name = GetXmlString(xDocument, "Activity", "Name");
                if (name == null || name != ActivityName)
                    return false;

                ushort[][] buttonData = new ushort[200][];
                ushort buttonDataCount = 0;
                foreach (XElement item in xDocument.Descendants("Activity"))
                {   // Get the button data attributes, see "Code.cs" in "Button" folder
                    // Button files use the same Coding attribute as card files, so only the Name
                    // check tells the two kinds of file apart.
                    if (item.Attribute("Coding") != null)
                    {
                        buttonData[buttonDataCount++] = ParseAttributeValue(item, "Coding");
                    }
                }

                // With no Coding entries the method returns false and ButtonCodingData keeps its
                // earlier rows.
                if (buttonDataCount > 0)
                {
                    ButtonCodingData = new ushort[200][];
                    ButtonCodingDataCount = buttonDataCount;
                    Array.Copy(buttonData, 0, ButtonCodingData, 0, buttonDataCount);
                    return true;
                }
                else return false;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Sorts a card code into fixed ranges and returns the card type together with a four-value
        /// default parameter set. The tests run from top to bottom and the first match wins, so a
        /// code that falls in a numbered range is never looked up in the note list. In this file
        /// only the type is used, by GetAttributeValue.
        /// </summary>
        public static (ushort, ushort[] CardType) GetCardTypeDefault(ushort OidCode)
        {
            // The & and | operators evaluate both sides but give the same boolean result as && and
            // || here, because the operands have no side effects. A music rest code gets its
            // offset from 5110 as its third value, so 5113 gives 3.
            if (OidCode >= 4005 & OidCode <= 4016)       // code forward cards
                return (Constants.CARD_MOVE, new ushort[4] { 0x3, 0xe8, 0x0, 0x06 });

            else if (OidCode >= 4017 & OidCode <= 4026)  // code right cards
                return (Constants.CARD_TURN, new ushort[4] { 0x3, 0xe8, 0x0, 0x5a });

            // turn angle 15, 30, 60 and 90 degrees
            else if (OidCode >= 4073 & OidCode <= 4076)
                return (Constants.CARD_TURNANGLE, new ushort[4] { 0x3, 0xe8, 0x0, 0x0F });

            else if (OidCode >= 4077 & OidCode <= 4080)
                return (Constants.CARD_TURNANGLE, new ushort[4] { 0x3, 0xe8, 0x0, 0x1E });

            else if (OidCode >= 4081 & OidCode <= 4084)
                return (Constants.CARD_TURNANGLE, new ushort[4] { 0x3, 0xe8, 0x0, 0x3C });

            else if (OidCode >= 4085 & OidCode <= 4088)
                return (Constants.CARD_TURNANGLE, new ushort[4] { 0x3, 0xe8, 0x0, 0x5A });

            else if (OidCode == 4027)  // code 180 (turn angle)
                return (Constants.CARD_TURNANGLE, new ushort[4] { 0x3, 0xe8, 0x0, 0xB4 });

            else if (OidCode == Constants.CARD_FUNCTION1 | OidCode == Constants.CARD_FUNCTION2)  // code function card
                return (Constants.CARD_FUNCTION, new ushort[4] { 0x0, 0x0, 0x0, 0x0 });

            else if (OidCode == Constants.CARD_MUSICSTOP)   // code sound card
                return (Constants.CARD_SOUND, new ushort[4] { 0x0, 0x0, 0x0, 0x0 });

            else if (OidCode >= 5110 & OidCode <= 5117)   // code music rest cards
                return (Constants.CARD_MUSICREST, new ushort[4] { 0x0, 0x0, (ushort)(OidCode-5110), 0x78 });

            else for (ushort i = 0; i < Commands.MusicNotes.Length; i++)    // code music notes
                {
                    // The note list is searched linearly, and the match at index i puts 37 + i in
                    // the second value, so the entry at index 2 gets 39.
                    ushort code = (ushort)Commands.MusicNotes[i];
                    if (OidCode == code)
                        // {0, 37, 3, 120} Cheering
                        return (Constants.CARD_MUSICNOTE, new ushort[4] { 0, (ushort)(37 + i), 0x3, 0x78 });
                }
            // Codes that match no range or list entry fall back to the default type with all-zero
            // values, and GetAttributeValue turns that type into Attribute and Value, both zero.
            return (Constants.CARD_DEFAULT, new ushort[4] { 0x0, 0x0, 0x0, 0x0 });
        }

        /// <summary>
        /// Return the attribute and valu strings
        /// </summary>
        /// <param name="OidCode"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        public static (ushort, string[], int[]) GetAttributeValue(ushort[] d)
        {
            // Turns a stored row into the attribute names and integer values that the Save methods
            // write; d must have at least five elements, and d[0] chooses the layout through
            // GetCardTypeDefault.
            int[] value = new int[4] { 0, 0, 0, 0 };
            // The names start in the default layout, with Value repeated at indexes 1 to 3; only
            // the music layouts write all four names, and they rename indexes 2 and 3 first.
            string[] attribute = new string[4] { "Attribute", "Value", "Value", "Value" };
            (ushort wType, ushort[] atts) = GetCardTypeDefault(d[0]);
            // Music notes pass the four fields through unchanged, which matches how
            // ParseAttributeValue stores Instrument, Key, Note and Tempo, one field each.
            if (wType == Constants.CARD_MUSICNOTE)
            {
                attribute[0] = "Instrument";     // Bytes 1, 2 are attributeCount and attributeValue
                attribute[1] = "Key";           // Bytes 1 and 2
                attribute[2] = "Note";           // Bytes 3 and 4
                attribute[3] = "Tempo";          // Bytes 5 and 6
                value[0] = d[1];
                value[1] = d[2];
                value[2] = d[3];     // Note
                value[3] = d[4];     // Tempo
            }

            else if (wType == Constants.CARD_MUSICREST)
            {   // Music rests
                // Rests keep the generic names for the first two fields and call the last two Note
                // and Tempo, and all four values are passed through as stored.
                attribute[0] = "Attribute";     // Bytes 1, 2 are attributeCount and attributeValue
                attribute[1] = "Value";           // Bytes 1 and 2
                attribute[2] = "Note";           // Bytes 3 and 4
                attribute[3] = "Tempo";          // Bytes 5 and 6
                value[0] = d[1];
                value[1] = d[2];
                value[2] = d[3];     // Note
                value[3] = d[4];     // Tempo
            }

            else if (wType == Constants.CARD_MOVE)    // forward
            {
                // Move cards recombine each pair of byte fields into one value, the reverse of the
                // StepRate and Distance split in ParseAttributeValue; a row {4005, 1, 44, 0, 90}
                // gives StepRate 300 and Distance 90.
                attribute[0] = "StepRate";     // Bytes 1, 2 are attributeCount and attributeValue
                attribute[1] = "Distance";           // Bytes 1 and 2
                value[0] = (d[1] << 8) | (d[2] & 0xff);
                value[1] = (d[3] << 8) | (d[4] & 0xff);
            }

            else if (wType == Constants.CARD_MOVE | wType == Constants.CARD_TURN | wType == Constants.CARD_TURNANGLE)    // turn
            {
                // Turn and angle cards use the same recombination, but the second value is named
                // Angle so that ParseAttributeValue reads it back into fields 3 and 4.
                attribute[0] = "StepRate";     // Bytes 1, 2 are attributeCount and attributeValue
                attribute[1] = "Angle";           // Bytes 1 and 2
                value[0] = (d[1] << 8) | (d[2] & 0xff);
                value[1] = (d[3] << 8) | (d[4] & 0xff);
            }

            else                             // Default
            {
                // Every other type writes Attribute and Value as zero, whatever its stored fields
                // hold.
                attribute[0] = "Attribute";     // Bytes 1, 2 are attributeCount and attributeValue
                attribute[1] = "Value";           // Bytes 1 and 2
                value[0] = 0;
                value[1] = 0;
            }
            return (wType, attribute, value);
        }

        /// <summary>
        /// Save card codings for CardCoding Pads (e.g. V1.09 and later)
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="CodingData"></param>
        /// <param name="CodingDataCount"></param>
        public static void SaveCardCodingXmlDocument(string ActivityName, string[] FileNamePath, string CodingStartTime)
        {
            // FileNamePath[0] is the target path and FileNamePath[1] an optional imported name, so
            // the array needs at least two elements. The skeleton is saved at once, which creates
            // or overwrites the target file before any content is built; a bad path fails here,
            // and an exception later on leaves just an empty root on disk.
            XDocument xDocument = new XDocument() { Declaration = new XDeclaration("1.0", "utf-8", null) };
            xDocument.Add(new XElement("Programmer"));                // Add root element "Programmer"
            xDocument.Save(FileNamePath[0]);
            xDocument = XDocument.Load(FileNamePath[0]);            // Must to be set

            // Add root element "Programmer"
            XElement firstLevel = new("Activity", new XAttribute("Name", ActivityName));
            // The Name entry is added first so that GetXmlString, which checks each element's
            // first attribute in document order, finds it when the file is read back.
            xDocument.Element("Programmer").Add(firstLevel);        // Add to root element "Programmer"

            // Add more elements and attributes
            firstLevel = new("Activity", new XAttribute("Created", Path.GetFileName(FileNamePath[0])));
            // Only the file name part of the target path is recorded, not its directory.
            xDocument.Element("Programmer").Add(firstLevel);       

            if (FileNamePath[1] != null)                             // If exists an imported file name
            {
                firstLevel = new("Activity", new XAttribute("Imported", FileNamePath[1]));
                xDocument.Element("Programmer").Add(firstLevel);    
            }

            string connection = "No Connection";                    // For simulated connections there is not BluetoothLEDeviceName
            if (BluetoothLEClass.BluetoothLEDeviceName != null)     // If exists then a real Bluetooth BGeniBit was connected
            {   // Otherwise real and sumulated connections are shown as "No Connection"
                connection = BluetoothLEClass.BluetoothLEDeviceName
                                    + " (" + BluetoothLEClass.BluetoothLEDeviceId + ")";
            }
            firstLevel = new("Activity", new XAttribute("Connected", connection));
            xDocument.Element("Programmer").Add(firstLevel);

            firstLevel = new("Activity", new XAttribute("Start", CodingStartTime));
            xDocument.Element("Programmer").Add(firstLevel);
            // The End stamp is the time of saving, while Start is whatever text the caller passes
            // in.
            firstLevel = new("Activity", new XAttribute("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            xDocument.Element("Programmer").Add(firstLevel);

            // The count entries are only informational: the readers count Coding, Sound and
            // Function entries themselves and do not read these attributes.
            firstLevel = new("Activity", new XAttribute("CodingData", CodingDataCount.ToString()));
            xDocument.Element("Programmer").Add(firstLevel);

            if (MusicDataCount > 0)
            {
                firstLevel = new("Activity", new XAttribute("MusicData", MusicDataCount.ToString()));
                xDocument.Element("Programmer").Add(firstLevel);
            }

            // Function count entries are written only for non-empty lists and are named
            // Function1Data or Function2Data by index.
            for (int i=0; i<2; i++)
            {
                if (FunctionDataCount[i] != 0)
                {
                    firstLevel = new("Activity", new XAttribute("Function" + (i + 1).ToString() + "Data", FunctionDataCount[i].ToString()));
                    xDocument.Element("Programmer").Add(firstLevel);
                }
            }

            // Store all codings for all cards
            for (int blockIndex = 0; blockIndex < CodingDataCount; blockIndex++)
            {   // For each block of coding for all cards excluding the START card because that card is fixed
                // Null rows below the count are skipped, and the remaining rows are written in
                // table order, which the reader restores.
                if (CodingData[blockIndex] != null)  
                {   // Create a new block node
                    (ushort type, string[] attribute, int[] value) = GetAttributeValue(CodingData[blockIndex]);
                    // Music note and rest cards write four parameter attributes; every other card
                    // writes only the first two.
                    if (type == Constants.CARD_MUSICNOTE || type == Constants.CARD_MUSICREST)
                    {
                        // Each entry's first attribute is Coding so that the reader can find it,
                        // followed by the card name and the parameter attributes, which
                        // ParseAttributeValue maps back to fields by name.
                        string note = Commands.GetCardName(CodingData[blockIndex][0]);
                        firstLevel = new("Activity",
                            new XAttribute("Coding", CodingData[blockIndex][0].ToString()),      // XML attribute
                            new XAttribute("Card", note),                       // XML attribute Card
                            new XAttribute(attribute[0], value[0].ToString()),      // XML attribute
                            new XAttribute(attribute[1], value[1].ToString()),      // XML attribute
                            new XAttribute(attribute[2], value[2].ToString()),      // XML attribute
                            new XAttribute(attribute[3], value[3].ToString())       // XML attribute
                        );
                    }
                    else
                    { 
                        // For a move card row {4005, 1, 44, 0, 90} this produces Coding="4005",
                        // the card name, StepRate="300" and Distance="90".
                        string note = Commands.GetCardName(CodingData[blockIndex][0]);
                        firstLevel = new("Activity",
                            new XAttribute("Coding", CodingData[blockIndex][0].ToString()),      // XML attribute
                            new XAttribute("Card", note),                       // XML attribute Card
                            new XAttribute(attribute[0], value[0].ToString()),      // XML attribute
                            new XAttribute(attribute[1], value[1].ToString())       // XML attribute
                        );
                    }
                    xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                }
            }

            // Store all codings for all music cards
            if (MusicDataCount > 0)
            {
                // Music rows are written under the Sound name, which is what
                // ReadCardCodingXmlDocument looks for; this loop has no null check, so every row
                // below MusicDataCount must be set.
                for (int blockIndex = 0; blockIndex < MusicDataCount; blockIndex++)
                {   // For each block of coding for all music cards
                    (ushort type, string[] attribute, int[] value) = GetAttributeValue(MusicData[blockIndex]);
                    string name = Commands.GetCardName(MusicData[blockIndex][0]);
                    // Note and rest rows get all four attributes and other rows only two, because
                    // the third and fourth default names are both Value, and XElement does not
                    // accept duplicate attribute names.
                    if (type == Constants.CARD_MUSICNOTE || type == Constants.CARD_MUSICREST)
                    {
                        firstLevel = new("Activity",
                            new XAttribute("Sound", MusicData[blockIndex][0].ToString()),       // XML attribute
                            new XAttribute("Card", name),                       // XML attribute Card
                            new XAttribute(attribute[0], value[0].ToString()),  // XML attribute
                            new XAttribute(attribute[1], value[1].ToString()),  // XML attribute
                            new XAttribute(attribute[2], value[2].ToString()),  // XML attribute
                            new XAttribute(attribute[3], value[3].ToString())   // XML attribute
                        );
                        xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                    }
                    else
                    {
                        firstLevel = new("Activity",
                            new XAttribute("Sound", MusicData[blockIndex][0].ToString()),       // XML attribute
                            new XAttribute("Card", name),                       // XML attribute Card
                            new XAttribute(attribute[0], value[0].ToString()),  // XML attribute
                            new XAttribute(attribute[1], value[1].ToString())  // XML attribute
                        );
                        xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                    }
                }
            }

            // Function entries come last and take Function1 or Function2 as their first attribute,
            // matching the names that the card reader scans for in its two passes.
            for (int f = 0; f < 2; f++)
            {   // For each function data to save in the file
                if (FunctionDataCount[f] != 0)
                {
                    // As with the sound rows there is no null check here, so every row below the
                    // function count must be set.
                    for (int blockIndex = 0; blockIndex < FunctionDataCount[f]; blockIndex++)
                    {   // For each function candidate to save in the file
                        (ushort type, string[] attribute, int[] value) = GetAttributeValue(FunctionData[f][blockIndex]);
                        string name = Commands.GetCardName(FunctionData[f][blockIndex][0]);
                        if (type == Constants.CARD_MUSICNOTE || type == Constants.CARD_MUSICREST)
                        {
                            firstLevel = new("Activity",
                                new XAttribute("Function" + (f + 1).ToString(),
                                FunctionData[f][blockIndex][0].ToString()),         // XML attribute
                                new XAttribute("Card", name),                   // XML attribute Card
                                new XAttribute(attribute[0], value[0].ToString()),  // XML attribute
                                new XAttribute(attribute[1], value[1].ToString()),  // XML attribute
                                new XAttribute(attribute[2], value[2].ToString()),  // XML attribute
                                new XAttribute(attribute[3], value[3].ToString())   // XML attribute
                            );
                            xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                        }
                        else
                        {
                            firstLevel = new("Activity",
                                new XAttribute("Function" + (f + 1).ToString(),
                                FunctionData[f][blockIndex][0].ToString()),         // XML attribute
                                new XAttribute("Card", name),                   // XML attribute Card
                                new XAttribute(attribute[0], value[0].ToString()),  // XML attribute
                                new XAttribute(attribute[1], value[1].ToString())   // XML attribute
                            );
                            xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                        }
                    }
                }
            }

            // This second save replaces the skeleton written at the start with the full document.
            xDocument.Save(FileNamePath[0]);                        // Save as XML document
        }
        /// <summary>
        /// Writes the music activity with the same skeleton, metadata and overwrite behaviour as
        /// the card save, but only from the music table and under the Music attribute that
        /// ReadMusicCodingXmlDocument reads.
        /// </summary>
        public static void SaveMusicCodingXmlDocument(string ActivityName, string[] FileNamePath, string CodingStartTime)
        {
            XDocument xDocument = new XDocument() { Declaration = new XDeclaration("1.0", "utf-8", null) };
            xDocument.Add(new XElement("Programmer"));                // Add root element "Programmer"
            xDocument.Save(FileNamePath[0]);
            xDocument = XDocument.Load(FileNamePath[0]);            // Must to be set

            // Add root element "Programmer"
            XElement firstLevel = new("Activity", new XAttribute("Name", ActivityName));
            // Name goes first for the same reason as in the card save: GetXmlString only matches
            // an element's first attribute.
            xDocument.Element("Programmer").Add(firstLevel);        // Add to root element "Programmer"

            // Add more elements and attributes
            firstLevel = new("Activity", new XAttribute("Created", Path.GetFileName(FileNamePath[0])));
            xDocument.Element("Programmer").Add(firstLevel);

            if (FileNamePath[1] != null)                             // If exists an imported file name
            {
                firstLevel = new("Activity", new XAttribute("Imported", FileNamePath[1]));
                xDocument.Element("Programmer").Add(firstLevel);
            }

            string connection = "No Connection";                    // For simulated connections there is not BluetoothLEDeviceName
            if (BluetoothLEClass.BluetoothLEDeviceName != null)     // If exists then a real Bluetooth BGeniBit was connected
            {   // Otherwise real and sumulated connections are shown as "No Connection"
                connection = BluetoothLEClass.BluetoothLEDeviceName
                                    + " (" + BluetoothLEClass.BluetoothLEDeviceId + ")";
            }
            firstLevel = new("Activity", new XAttribute("Connected", connection));
            xDocument.Element("Programmer").Add(firstLevel);

            firstLevel = new("Activity", new XAttribute("Start", CodingStartTime));
            xDocument.Element("Programmer").Add(firstLevel);
            firstLevel = new("Activity", new XAttribute("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            xDocument.Element("Programmer").Add(firstLevel);

            // With no music rows, neither the count entry nor any data entry is written and the
            // file holds only metadata; reading it back still returns true.
            if (MusicDataCount > 0)
            {
                firstLevel = new("Activity", new XAttribute("MusicData", MusicDataCount.ToString()));
                xDocument.Element("Programmer").Add(firstLevel);
            }

            // Store all codings for all cards
            if (MusicDataCount > 0)
            {
                // Rows are written in table order, and the reader restores that order because it
                // collects Music entries in document order.
                for (int blockIndex = 0; blockIndex < MusicDataCount; blockIndex++)
                {   // For each block of coding for all music cards
                    (ushort type, string[] attribute, int[] value) = GetAttributeValue(MusicData[blockIndex]);
                    string name = Commands.GetCardName(MusicData[blockIndex][0]);
                    // The four-attribute form is used only for note and rest rows, whose four
                    // names are all different.
                    if (type == Constants.CARD_MUSICNOTE || type == Constants.CARD_MUSICREST)
                    {
                        firstLevel = new("Activity",
                            new XAttribute("Music", MusicData[blockIndex][0].ToString()),       // XML attribute
                            new XAttribute("Card", name),                       // XML attribute Card
                            new XAttribute(attribute[0], value[0].ToString()),  // XML attribute
                            new XAttribute(attribute[1], value[1].ToString()),  // XML attribute
                            new XAttribute(attribute[2], value[2].ToString()),  // XML attribute
                            new XAttribute(attribute[3], value[3].ToString())   // XML attribute
                        );
                        xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                    }
                    else
                    {
                        firstLevel = new("Activity",
                            new XAttribute("Music", MusicData[blockIndex][0].ToString()),       // XML attribute
                            new XAttribute("Card", name),                       // XML attribute Card
                            new XAttribute(attribute[0], value[0].ToString()),  // XML attribute
                            new XAttribute(attribute[1], value[1].ToString())  // XML attribute
                        );
                        xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                    }
                }
            }          

            xDocument.Save(FileNamePath[0]);                        // Save as XML document
        }

        /// <summary>
        /// Writes the drawing activity: the usual metadata, a DrawingData count and one Drawing
        /// entry for each non-null row.
        /// </summary>
        public static void SaveDrawingXmlDocument(string ActivityName, string[] FileNamePath, string CodingStartTime)
        {
            XDocument xDocument = new XDocument() { Declaration = new XDeclaration("1.0", "utf-8", null) };
            xDocument.Add(new XElement("Programmer"));                // Add root element "Programmer"
            xDocument.Save(FileNamePath[0]);
            xDocument = XDocument.Load(FileNamePath[0]);            // Must to be set

            // Add root element "Programmer"
            XElement firstLevel = new("Activity", new XAttribute("Name", ActivityName));
            xDocument.Element("Programmer").Add(firstLevel);        // Add to root element "Programmer"

            // Add more elements and attributes
            firstLevel = new("Activity", new XAttribute("Created", Path.GetFileName(FileNamePath[0])));
            xDocument.Element("Programmer").Add(firstLevel);

            if (FileNamePath[1] != null)                             // If exists an imported file name
            {
                firstLevel = new("Activity", new XAttribute("Imported", FileNamePath[1]));
                xDocument.Element("Programmer").Add(firstLevel);
            }

            string connection = "No Connection";                    // For simulated connections there is not BluetoothLEDeviceName
            if (BluetoothLEClass.BluetoothLEDeviceName != null)     // If exists then a real Bluetooth BGeniBit was connected
            {   // Otherwise real and sumulated connections are shown as "No Connection"
                connection = BluetoothLEClass.BluetoothLEDeviceName
                                    + " (" + BluetoothLEClass.BluetoothLEDeviceId + ")";
            }
            firstLevel = new("Activity", new XAttribute("Connected", connection));
            xDocument.Element("Programmer").Add(firstLevel);

            firstLevel = new("Activity", new XAttribute("Start", CodingStartTime));
            xDocument.Element("Programmer").Add(firstLevel);
            firstLevel = new("Activity", new XAttribute("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            xDocument.Element("Programmer").Add(firstLevel);

            // The count entry is written even when it is zero.
            firstLevel = new("Activity", new XAttribute("DrawingData", DrawingDataCount.ToString()));
            xDocument.Element("Programmer").Add(firstLevel);

            // Store all codings for all cards
            for (int blockIndex = 0; blockIndex < DrawingDataCount; blockIndex++)
            {   // For each block of coding for all cards excluding the START card because that card is fixed
                // Drawing rows always use the two-attribute form, so for a music type code only
                // its first two values reach the file.
                if (DrawingData[blockIndex] != null)  
                {   // Create a new block node
                    (ushort type, string[] attribute, int[] value) = GetAttributeValue(DrawingData[blockIndex]);
                    string name = Commands.GetCardName(DrawingData[blockIndex][0]);
                    firstLevel = new("Activity",
                        new XAttribute("Drawing", DrawingData[blockIndex][0].ToString()),      // XML attribute
                        new XAttribute("Card", name),                       // XML attribute Card
                        new XAttribute(attribute[0], value[0].ToString()),      // XML attribute
                        new XAttribute(attribute[1], value[1].ToString())       // XML attribute
                    );
                    xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                }
            }

            xDocument.Save(FileNamePath[0]);                        // Save as XML document
        }
        /// <summary>
        /// Writes the button activity in the same way as the drawing save, but from
        /// ButtonCodingData and under the Coding attribute name, with a CodingData count entry.
        /// </summary>
        public static void SaveButtonCodingXmlDocument(string ActivityName, string[] FileNamePath, string CodingStartTime)
        {
            XDocument xDocument = new XDocument() { Declaration = new XDeclaration("1.0", "utf-8", null) };
            xDocument.Add(new XElement("Programmer"));                // Add root element "Programmer"
            xDocument.Save(FileNamePath[0]);
            xDocument = XDocument.Load(FileNamePath[0]);            // Must to be set

            // Add root element "Programmer"
            XElement firstLevel = new("Activity", new XAttribute("Name", ActivityName));
            xDocument.Element("Programmer").Add(firstLevel);        // Add to root element "Programmer"

            // Add more elements and attributes
            firstLevel = new("Activity", new XAttribute("Created", Path.GetFileName(FileNamePath[0])));
            xDocument.Element("Programmer").Add(firstLevel);

            if (FileNamePath[1] != null)                             // If exists an imported file name
            {
                firstLevel = new("Activity", new XAttribute("Imported", FileNamePath[1]));
                xDocument.Element("Programmer").Add(firstLevel);
            }

            string connection = "No Connection";                    // For simulated connections there is not BluetoothLEDeviceName
            if (BluetoothLEClass.BluetoothLEDeviceName != null)     // If exists then a real Bluetooth BGeniBit was connected
            {   // Otherwise real and sumulated connections are shown as "No Connection"
                connection = BluetoothLEClass.BluetoothLEDeviceName
                                    + " (" + BluetoothLEClass.BluetoothLEDeviceId + ")";
            }
            firstLevel = new("Activity", new XAttribute("Connected", connection));
            xDocument.Element("Programmer").Add(firstLevel);

            firstLevel = new("Activity", new XAttribute("Start", CodingStartTime));
            xDocument.Element("Programmer").Add(firstLevel);
            firstLevel = new("Activity", new XAttribute("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            xDocument.Element("Programmer").Add(firstLevel);

            firstLevel = new("Activity", new XAttribute("CodingData", ButtonCodingDataCount.ToString()));
            xDocument.Element("Programmer").Add(firstLevel);

            // Store all codings for all cards
            for (int blockIndex = 0; blockIndex < ButtonCodingDataCount; blockIndex++)
            {   // For each block of coding for all cards excluding the START card because that card is fixed
                // Null rows are skipped, and every row gets only two parameter attributes whatever
                // its type.
                if (ButtonCodingData[blockIndex] != null)
                {   // Create a new block node
                    (ushort type, string[] attribute, int[] value) = GetAttributeValue(ButtonCodingData[blockIndex]);
                    string name = Commands.GetCardName(ButtonCodingData[blockIndex][0]);
                    firstLevel = new("Activity",
                        new XAttribute("Coding", ButtonCodingData[blockIndex][0].ToString()),      // XML attribute
                        new XAttribute("Card", name),                       // XML attribute Card
                        new XAttribute(attribute[0], value[0].ToString()),      // XML attribute
                        new XAttribute(attribute[1], value[1].ToString())       // XML attribute
                    );
                    xDocument.Element("Programmer").Add(firstLevel);        // Add the element as a node (based on the new block count)
                }
            }

            xDocument.Save(FileNamePath[0]);                        // Save as XML document
        }
        #region "Save "
        /// <summary>
        /// Save the card codings to a Python file
        /// </summary>
        /// <param name="ActivityName"></param>
        /// <param name="fileName"></param>
        public static void SaveCardCodingToPythonFile(string ActivityName, string fileName)
        {
            // The byte count is 7 header bytes plus 6 per row, split into high and low bytes; 3
            // rows give 25, so b1 = 0 and b2 = 25, and 50 rows give 307, so b1 = 1 and b2 = 51.
            int b = 7 + CodingDataCount * 6;
            byte b1 = (byte)((b >> 8) & 0xff);
            byte b2 = (byte)(b & 0xff);
            string header1 = "# File: " + Path.GetFileName(fileName) + "\n" +
                        "# Created: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
            // A byte joined to a string prints in decimal, so b1 and b2 appear as plain numbers in
            // the generated bytearray. ActivityName becomes the Python class name, so it must be a
            // valid Python identifier for the script to run.
            string header2 = "import sys\n" +
            "import asyncio\n" +
            "import keyboard\n" +
            "from bleak import BleakScanner\n" +
            "from bleak import BleakClient\n\n" +
            "# Refer to Visual Studio Code https://code.visualstudio.com/\n" +
            "# Refer to Bluetooth module https://pypi.org/project/bleak/\n" +
            "# Refer to Keyboard module https://pypi.org/project/keyboard\n\n" +
            "class " + ActivityName + ":\n" +
            "\tdef __init__(self):\n\n" +
            "\t\t# Bluetooth UUID characteristics (\"6E400001-b5a3-f393-e0A9-e50e24dcca9e\"):\n" +
            "\t\tself.writeUuid = \"6e400002-b5a3-f393-e0a9-e50e24dcca9e\"\n" +
            "\t\tself.readUuid = \"6e400003-b5a3-f393-e0a9-e50e24dcca9e\"\n\n" +
            "\t# Reading data received from the robot.\n" +
            "\tdef read(self, sendor, data):\n" +
            "\t\tpass\n\n" +
            "\t# Scan and connect a filtered robot among nearby Bluetooth devices.\n" +
            "\tdef filtered(self, device, adv_data):\n" +
            "\t\treturn adv_data.local_name.startswith('GENI') and device.address not in set()\n" +
            "\tasync def scan(self):\n" +
            "\t\tdevice = await BleakScanner.find_device_by_filter(self.filtered, timeout = 4.0)\n" +
            "\t\trobot = BleakClient(device.address)\n" +
            "\t\tawait robot.connect()\n" +
            "\t\tprint(device)\n" +
            "\t\treturn robot\n\n" +
            "\t# Before running this Python file, start Bluetooth by pressing the robot's button.\n" +
            "\tasync def run(self, robot):\n\n" +
            "\t\t# Create mandatory and coding card data, see MELDEVIK Python command referece and guide.\n" +
            "\t\tMandatory = bytearray([0xA1, 0, 0, 0xC1, " + b1 + ", " + b2 + ", 1])";
            // Each row becomes a six-number list: the card code split into high and low bytes,
            // followed by fields 1 to 4 as hex.
            string header3 = "\t\tCard = [";
            for (int i = 0; i < CodingDataCount; i++)
            {   // For each block of coding for all cards
                // Every row below the count must be non-null here. A null row throws before the
                // file is opened, and no file is written.
                ushort cardCode = CodingData[i][0];
                // The name is looked up before the rest substitution below, so a rest row keeps
                // its own card name in the trailing comment while its bytes and printed code use
                // 4051.
                string cardName = Commands.GetCardName(cardCode);
                // Substitute card code of the music rest with the 4051 when devloped in Processing   
                if (cardCode >= 5110 & cardCode <= 5117)
                    cardCode = 4051;
                // For example, rest code 5113 is written as 0x0F, 0xD3, because 4051 is 0x0FD3.
                // The X2 format pads to two digits but does not truncate, so a field above 255
                // prints three or more hex digits.
                header3 += "\n\t\t\t[" +
                    "0x" + ((byte)((cardCode >> 8) & 0xff)).ToString("X2") +    // Card code High Byte
                    ", 0x" + ((byte)((cardCode) & 0xff)).ToString("X2") +       // Card code Low Byte
                    ", 0x" + CodingData[i][1].ToString("X2") +
                    ", 0x" + CodingData[i][2].ToString("X2") +
                    ", 0x" + CodingData[i][3].ToString("X2") +
                    ", 0x" + CodingData[i][4].ToString("X2");
                // Every row except the last gets a trailing comma, keeping the Python list well
                // formed; with zero rows the list is empty and the header count is 7.
                if (i < CodingDataCount-1)
                    header3 += "],\t# " + cardCode.ToString() + " " + cardName;
                else
                    header3 += "]\t# " + cardCode.ToString() + " " + cardName;
            }
            header3 += "\n\t\t]";

            // The rest of the script is fixed text with only ActivityName inserted; it resends the
            // header and every row each time the up key is pressed, until escape is pressed.
            string header4 = "\n\t\t# Notify bytes to read\n" +
                    "\t\tawait robot.start_notify(self.readUuid, self.read)\n\n" +
                    "\t\t# Write mandatory and coding data to the robot.\n" +
                    "\t\twhile not keyboard.is_pressed('esc'):\n" +
                    "\t\t\tself.read = await robot.read_gatt_char(self.readUuid)\n" +
                    "\t\t\tif keyboard.is_pressed('up'):\n" +
                    "\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Mandatory, True)\n" +
                    "\t\t\t\tfor i in range(len(Card)):\n" +
                    "\t\t\t\t\tData = bytearray(Card[i])\n" +
                    "\t\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Data, True)\n" +
                    "\t\ttry:\n" +
                    "\t\t\tawait asyncio.wait_for(robot.disconnect(), 2.0)\n" +
                    "\t\texcept Exception as e:\n" +
                    "\t\t\tpass\n\n" +
                    "def main():\n" +
                    "\trobot = asyncio.new_event_loop().run_until_complete(" + ActivityName + "().scan())\n" +
                    "\tasyncio.new_event_loop().run_until_complete(" + ActivityName + "().run(robot))\n\n" +
                    "if __name__ == '__main__':\n" +
                    "\tsys.exit(main())";
            // A write failure reaches the caller, as it does for the XML files. StreamWriter
            // overwrites an existing file.
            string delimiter = "\t";
            using StreamWriter writer = new StreamWriter(fileName);
            // The four parts are written in order as lines: the file comment, the imports and
            // class with the header bytes, the Card list, and the send loop with main.
            writer.WriteLine(String.Join(delimiter, header1));
            writer.WriteLine(String.Join(delimiter, header2));
            writer.WriteLine(String.Join(delimiter, header3));
            writer.WriteLine(String.Join(delimiter, header4));
            writer.Close();
        }

        /// <summary>
        /// Save the music codings to a Python file
        /// </summary>
        /// <param name="ActivityName"></param>
        /// <param name="fileName"></param>
        public static void SaveMusicCodingToPythonFile(string ActivityName, string fileName)
        {
            // Builds the same script from the music table; the first header byte is 0xA3 rather
            // than 0xA1, and the count is 7 + 6 × MusicDataCount, so 4 rows give 31.
            int b = 7 + MusicDataCount * 6;
            byte b1 = (byte)((b >> 8) & 0xff);
            byte b2 = (byte)(b & 0xff);
            string header1 = "# File: " + Path.GetFileName(fileName) + "\n" +
                        "# Created: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
            string header2 = "import sys\n" +
            "import asyncio\n" +
            "import keyboard\n" +
            "from bleak import BleakScanner\n" +
            "from bleak import BleakClient\n\n" +
            "# Refer to Visual Studio Code https://code.visualstudio.com/\n" +
            "# Refer to Bluetooth module https://pypi.org/project/bleak/\n" +
            "# Refer to Keyboard module https://pypi.org/project/keyboard\n\n" +
            "class " + ActivityName + ":\n" +
            "\tdef __init__(self):\n\n" +
            "\t\t# Bluetooth UUID characteristics (\"6E400001-b5a3-f393-e0A9-e50e24dcca9e\"):\n" +
            "\t\tself.writeUuid = \"6e400002-b5a3-f393-e0a9-e50e24dcca9e\"\n" +
            "\t\tself.readUuid = \"6e400003-b5a3-f393-e0a9-e50e24dcca9e\"\n\n" +
            "\t# Reading data received from the robot.\n" +
            "\tdef read(self, sendor, data):\n" +
            "\t\tpass\n\n" +
            "\t# Scan and connect a filtered robot among nearby Bluetooth devices.\n" +
            "\tdef filtered(self, device, adv_data):\n" +
            "\t\treturn adv_data.local_name.startswith('GENI') and device.address not in set()\n" +
            "\tasync def scan(self):\n" +
            "\t\tdevice = await BleakScanner.find_device_by_filter(self.filtered, timeout = 4.0)\n" +
            "\t\trobot = BleakClient(device.address)\n" +
            "\t\tawait robot.connect()\n" +
            "\t\tprint(device)\n" +
            "\t\treturn robot\n\n" +
            "\t# Before running this Python file, start Bluetooth by pressing the robot's button.\n" +
            "\tasync def run(self, robot):\n\n" +
            "\t\t# Create mandatory and music data, see MELDEVIK Python command referece and guide.\n" +
            "\t\tMandatory = bytearray([0xA3, 0, 0, 0xC1, " + b1 + ", " + b2 + ", 1])";
            string header3 = "\t\tCard = [";
            for (int i = 0; i < MusicDataCount; i++)
            {   // For each block of coding for all music cards
                // A null row below MusicDataCount throws here, before the output file is opened,
                // so no file is written.
                ushort cardCode = MusicData[i][0];
                string cardName = Commands.GetCardName(cardCode);
                // Substitute card code of the music rest with the 4051 when devloped in Processing   
                if (cardCode >= 5110 & cardCode <= 5117)
                    cardCode = 4051;
                // Rest codes 5110 to 5117 are printed as 4051 here too, while the comment keeps
                // the name of the original code.
                header3 += "\n\t\t\t[" +
                    "0x" + ((byte)((cardCode >> 8) & 0xff)).ToString("X2") +    // Card code High Byte
                    ", 0x" + ((byte)((cardCode) & 0xff)).ToString("X2") +       // Card code Low Byte
                    ", 0x" + MusicData[i][1].ToString("X2") +
                    ", 0x" + MusicData[i][2].ToString("X2") +
                    ", 0x" + MusicData[i][3].ToString("X2") +
                    ", 0x" + MusicData[i][4].ToString("X2");
                // Only the last row has no trailing comma, as in the card export.
                if (i < MusicDataCount - 1)
                    header3 += "],\t# " + cardCode.ToString() + " " + cardName;
                else
                    header3 += "]\t# " + cardCode.ToString() + " " + cardName;
            }
            header3 += "\n\t\t]";

            string header4 = "\n\t\t# Notify bytes to read\n" +
                    "\t\tawait robot.start_notify(self.readUuid, self.read)\n\n" +
                    "\t\t# Write mandatory and coding data to the robot.\n" +
                    "\t\twhile not keyboard.is_pressed('esc'):\n" +
                    "\t\t\tself.read = await robot.read_gatt_char(self.readUuid)\n" +
                    "\t\t\tif keyboard.is_pressed('up'):\n" +
                    "\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Mandatory, True)\n" +
                    "\t\t\t\tfor i in range(len(Card)):\n" +
                    "\t\t\t\t\tData = bytearray(Card[i])\n" +
                    "\t\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Data, True)\n" +
                    "\t\ttry:\n" +
                    "\t\t\tawait asyncio.wait_for(robot.disconnect(), 2.0)\n" +
                    "\t\texcept Exception as e:\n" +
                    "\t\t\tpass\n\n" +
                    "def main():\n" +
                    "\trobot = asyncio.new_event_loop().run_until_complete(" + ActivityName + "().scan())\n" +
                    "\tasyncio.new_event_loop().run_until_complete(" + ActivityName + "().run(robot))\n\n" +
                    "if __name__ == '__main__':\n" +
                    "\tsys.exit(main())";
            string delimiter = "\t";
            using StreamWriter writer = new StreamWriter(fileName);
            writer.WriteLine(String.Join(delimiter, header1));
            writer.WriteLine(String.Join(delimiter, header2));
            writer.WriteLine(String.Join(delimiter, header3));
            writer.WriteLine(String.Join(delimiter, header4));
            writer.Close();
        }

        /// <summary>
        /// Save the drawing codings to a Python file
        /// </summary>
        /// <param name="ActivityName"></param>
        /// <param name="fileName"></param>
        public static void SaveDrawingToPythonFile(string ActivityName, string fileName)
        {
            // The drawing export uses the same 0xA1 first header byte as the card export and 7 + 6
            // × DrawingDataCount bytes; 10 rows give 67, so b1 = 0 and b2 = 67.
            int b = 7 + DrawingDataCount * 6;
            byte b1 = (byte)((b >> 8) & 0xff);
            byte b2 = (byte)(b & 0xff);
            string header1 = "# File: " + Path.GetFileName(fileName) + "\n" +
                        "# Created: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
            string header2 = "import sys\n" +
            "import asyncio\n" +
            "import keyboard\n" +
            "from bleak import BleakScanner\n" +
            "from bleak import BleakClient\n\n" +
            "# Refer to Visual Studio Code https://code.visualstudio.com/\n" +
            "# Refer to Bluetooth module https://pypi.org/project/bleak/\n" +
            "# Refer to Keyboard module https://pypi.org/project/keyboard\n\n" +
            "class " + ActivityName + ":\n" +
            "\tdef __init__(self):\n\n" +
            "\t\t# Bluetooth UUID characteristics (\"6E400001-b5a3-f393-e0A9-e50e24dcca9e\"):\n" +
            "\t\tself.writeUuid = \"6e400002-b5a3-f393-e0a9-e50e24dcca9e\"\n" +
            "\t\tself.readUuid = \"6e400003-b5a3-f393-e0a9-e50e24dcca9e\"\n\n" +
            "\t# Reading data received from the robot.\n" +
            "\tdef read(self, sendor, data):\n" +
            "\t\tpass\n\n" +
            "\t# Scan and connect a filtered robot among nearby Bluetooth devices.\n" +
            "\tdef filtered(self, device, adv_data):\n" +
            "\t\treturn adv_data.local_name.startswith('GENI') and device.address not in set()\n" +
            "\tasync def scan(self):\n" +
            "\t\tdevice = await BleakScanner.find_device_by_filter(self.filtered, timeout = 4.0)\n" +
            "\t\trobot = BleakClient(device.address)\n" +
            "\t\tawait robot.connect()\n" +
            "\t\tprint(device)\n" +
            "\t\treturn robot\n\n" +
            "\t# Before running this Python file, start Bluetooth by pressing the robot's button.\n" +
            "\tasync def run(self, robot):\n\n" +
            "\t\t# Create mandatory and drawing data, see MELDEVIK Python command referece and guide.\n" +
            "\t\tMandatory = bytearray([0xA1, 0, 0, 0xC1, " + b1 + ", " + b2 + ", 1])";
            string header3 = "\t\tCard = [";
            for (int i = 0; i < DrawingDataCount; i++)
            {   // For each block of coding for all cards
                // A null row below DrawingDataCount throws here, before the output file is opened.
                ushort cardCode = DrawingData[i][0];
                string cardName = Commands.GetCardName(cardCode);
                // Substitute card code of the music rest with the 4051 when devloped in Processing   
                if (cardCode >= 5110 & cardCode <= 5117)
                    cardCode = 4051;
                // Fields 1 to 4 are printed with X2 exactly as they are stored, so the byte pairs
                // split by ParseAttributeValue reach the script unchanged.
                header3 += "\n\t\t\t[" +
                    "0x" + ((byte)((cardCode >> 8) & 0xff)).ToString("X2") +    // Card code High Byte
                    ", 0x" + ((byte)((cardCode) & 0xff)).ToString("X2") +       // Card code Low Byte
                    ", 0x" + DrawingData[i][1].ToString("X2") +
                    ", 0x" + DrawingData[i][2].ToString("X2") +
                    ", 0x" + DrawingData[i][3].ToString("X2") +
                    ", 0x" + DrawingData[i][4].ToString("X2");
                if (i < DrawingDataCount - 1)
                    header3 += "],\t# " + cardCode.ToString() + " " + cardName;
                else
                    header3 += "]\t# " + cardCode.ToString() + " " + cardName;
            }
            header3 += "\n\t\t]";

            string header4 = "\n\t\t# Notify bytes to read\n" +
                    "\t\tawait robot.start_notify(self.readUuid, self.read)\n\n" +
                    "\t\t# Write mandatory and drawing data to the robot.\n" +
                    "\t\twhile not keyboard.is_pressed('esc'):\n" +
                    "\t\t\tself.read = await robot.read_gatt_char(self.readUuid)\n" +
                    "\t\t\tif keyboard.is_pressed('up'):\n" +
                    "\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Mandatory, True)\n" +
                    "\t\t\t\tfor i in range(len(Card)):\n" +
                    "\t\t\t\t\tData = bytearray(Card[i])\n" +
                    "\t\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Data, True)\n" +
                    "\t\ttry:\n" +
                    "\t\t\tawait asyncio.wait_for(robot.disconnect(), 2.0)\n" +
                    "\t\texcept Exception as e:\n" +
                    "\t\t\tpass\n\n" +
                    "def main():\n" +
                    "\trobot = asyncio.new_event_loop().run_until_complete(" + ActivityName + "().scan())\n" +
                    "\tasyncio.new_event_loop().run_until_complete(" + ActivityName + "().run(robot))\n\n" +
                    "if __name__ == '__main__':\n" +
                    "\tsys.exit(main())";
            string delimiter = "\t";
            using StreamWriter writer = new StreamWriter(fileName);
            writer.WriteLine(String.Join(delimiter, header1));
            writer.WriteLine(String.Join(delimiter, header2));
            writer.WriteLine(String.Join(delimiter, header3));
            writer.WriteLine(String.Join(delimiter, header4));
            writer.Close();
        }

        /// <summary>
        /// Save the button codings to a Python file
        /// </summary>
        /// <param name="ActivityName"></param>
        /// <param name="fileName"></param>
        public static void SaveButtonCodingToPythonFile(string ActivityName, string fileName)
        {
            // The button export counts 7 + 6 × ButtonCodingDataCount bytes; 200 rows, the table's
            // limit, give 1207, so b1 = 4 and b2 = 183.
            int b = 7 + ButtonCodingDataCount * 6;
            byte b1 = (byte)((b >> 8) & 0xff);
            byte b2 = (byte)(b & 0xff);
            string header1 = "# File: " + Path.GetFileName(fileName) + "\n" +
                        "# Created: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
            string header2 = "import sys\n" +
            "import asyncio\n" +
            "import keyboard\n" +
            "from bleak import BleakScanner\n" +
            "from bleak import BleakClient\n\n" +
            "# Refer to Visual Studio Code https://code.visualstudio.com/\n" +
            "# Refer to Bluetooth module https://pypi.org/project/bleak/\n" +
            "# Refer to Keyboard module https://pypi.org/project/keyboard\n\n" +
            "class " + ActivityName + ":\n" +
            "\tdef __init__(self):\n\n" +
            "\t\t# Bluetooth UUID characteristics (\"6E400001-b5a3-f393-e0A9-e50e24dcca9e\"):\n" +
            "\t\tself.writeUuid = \"6e400002-b5a3-f393-e0a9-e50e24dcca9e\"\n" +
            "\t\tself.readUuid = \"6e400003-b5a3-f393-e0a9-e50e24dcca9e\"\n\n" +
            "\t# Reading data received from the robot.\n" +
            "\tdef read(self, sendor, data):\n" +
            "\t\tpass\n\n" +
            "\t# Scan and connect a filtered robot among nearby Bluetooth devices.\n" +
            "\tdef filtered(self, device, adv_data):\n" +
            "\t\treturn adv_data.local_name.startswith('GENI') and device.address not in set()\n" +
            "\tasync def scan(self):\n" +
            "\t\tdevice = await BleakScanner.find_device_by_filter(self.filtered, timeout = 4.0)\n" +
            "\t\trobot = BleakClient(device.address)\n" +
            "\t\tawait robot.connect()\n" +
            "\t\tprint(device)\n" +
            "\t\treturn robot\n\n" +
            "\t# Before running this Python file, start Bluetooth by pressing the robot's button.\n" +
            "\tasync def run(self, robot):\n\n" +
            "\t\t# Create mandatory and button coding data, see MELDEVIK Python command referece and guide.\n" +
            "\t\tMandatory = bytearray([0xA1, 0, 0, 0xC1, " + b1 + ", " + b2 + ", 1])";
            string header3 = "\t\tCard = [";
            for (int i = 0; i < ButtonCodingDataCount; i++)
            {   // For each block of coding for all cards
                // A null row below ButtonCodingDataCount throws here, before the output file is
                // opened.
                ushort cardCode = ButtonCodingData[i][0];
                string cardName = Commands.GetCardName(cardCode);
                // Substitute card code of the music rest with the 4051 when devloped in Processing   
                if (cardCode >= 5110 & cardCode <= 5117)
                    cardCode = 4051;
                header3 += "\n\t\t\t[" +
                    "0x" + ((byte)((cardCode >> 8) & 0xff)).ToString("X2") +    // Card code High Byte
                    ", 0x" + ((byte)((cardCode) & 0xff)).ToString("X2") +       // Card code Low Byte
                    ", 0x" + ButtonCodingData[i][1].ToString("X2") +
                    ", 0x" + ButtonCodingData[i][2].ToString("X2") +
                    ", 0x" + ButtonCodingData[i][3].ToString("X2") +
                    ", 0x" + ButtonCodingData[i][4].ToString("X2");
                // The last row is written with no trailing comma so that the Python list closes
                // cleanly.
                if (i < ButtonCodingDataCount - 1)
                    header3 += "],\t# " + cardCode.ToString() + " " + cardName;
                else
                    header3 += "]\t# " + cardCode.ToString() + " " + cardName;
            }
            header3 += "\n\t\t]";

            string header4 = "\n\t\t# Notify bytes to read\n" +
                    "\t\tawait robot.start_notify(self.readUuid, self.read)\n\n" +
                    "\t\t# Write mandatory and button coding data to the robot.\n" +
                    "\t\twhile not keyboard.is_pressed('esc'):\n" +
                    "\t\t\tself.read = await robot.read_gatt_char(self.readUuid)\n" +
                    "\t\t\tif keyboard.is_pressed('up'):\n" +
                    "\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Mandatory, True)\n" +
                    "\t\t\t\tfor i in range(len(Card)):\n" +
                    "\t\t\t\t\tData = bytearray(Card[i])\n" +
                    "\t\t\t\t\tawait robot.write_gatt_char(self.writeUuid, Data, True)\n" +
                    "\t\ttry:\n" +
                    "\t\t\tawait asyncio.wait_for(robot.disconnect(), 2.0)\n" +
                    "\t\texcept Exception as e:\n" +
                    "\t\t\tpass\n\n" +
                    "def main():\n" +
                    "\trobot = asyncio.new_event_loop().run_until_complete(" + ActivityName + "().scan())\n" +
                    "\tasyncio.new_event_loop().run_until_complete(" + ActivityName + "().run(robot))\n\n" +
                    "if __name__ == '__main__':\n" +
                    "\tsys.exit(main())";
            string delimiter = "\t";
            using StreamWriter writer = new StreamWriter(fileName);
            // The file is created or overwritten only at this point, after the whole text has been
            // built.
            writer.WriteLine(String.Join(delimiter, header1));
            writer.WriteLine(String.Join(delimiter, header2));
            writer.WriteLine(String.Join(delimiter, header3));
            writer.WriteLine(String.Join(delimiter, header4));
            writer.Close();
        }
        #endregion
    }
}
