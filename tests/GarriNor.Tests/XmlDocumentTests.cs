/*
 * Round-trips each file kind through Save and Read on a temporary file. Before each Read the data
 * is cleared, so a passing comparison means the file alone restored it. The tests also check that
 * a file of one kind is refused as another, that card file names map to codes both ways, and that
 * the Python exports write the expected lines and pass on a missing folder as an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GarriNor.Tests
{
    /// <summary>
    /// Save and Open of the four file kinds, and the Python export.
    /// </summary>
    public class XmlDocumentTests : RobotTestBase, IDisposable
    {
        /// <summary>
        /// Each test instance gets its own file name, so tests never read one another's files.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        /// <summary>
        /// xUnit calls Dispose after each test; File.Delete does not throw when the file was never
        /// written.
        /// </summary>
        public void Dispose() => File.Delete(file);

        /// <summary>
        /// Only the rows up to the count are compared, since the null slots after them are not
        /// saved.
        /// </summary>
        private static ushort[][] Used(ushort[][] rows, int count) => rows.Take(count).ToArray();

        [Fact]
        public void CardFile_OpensTheSavedProgramFunctionsAndMusic()
        {
            ushort[][] coding = Rows(Constants.CARD_START, 4005, 4027, Constants.CARD_FUNCTION1, 0x1004, Constants.CARD_STOP);
            ushort[][] function = Rows(Constants.CARD_FUNCTION1, 4017, Constants.CARD_FUNCTION1);
            ushort[][] music = Rows(Constants.CARD_MUSICSTOP, 0x0FC0, Constants.CARD_MUSICSTOP);
            XMLDocument.CodingData = coding; XMLDocument.CodingDataCount = 6;
            XMLDocument.FunctionData[0] = function; XMLDocument.FunctionDataCount[0] = 3;
            // With function slot 1 empty, the file holds the program, one function and the music.
            XMLDocument.FunctionDataCount[1] = 0;
            XMLDocument.MusicData = music; XMLDocument.MusicDataCount = 3;

            XMLDocument.SaveCardCodingXmlDocument("Card Coding", new string[] { file, null }, "2026-12-14 10:00:00");
            // The data is cleared before the Read, so any rows that match must have come from the
            // file.
            XMLDocument.CodingData = new ushort[200][]; XMLDocument.CodingDataCount = 0;
            XMLDocument.FunctionData[0] = new ushort[200][]; XMLDocument.FunctionDataCount[0] = 0;
            XMLDocument.MusicData = new ushort[200][]; XMLDocument.MusicDataCount = 0;

            Assert.True(XMLDocument.ReadCardCodingXmlDocument("Card Coding", file));
            Assert.Equal(Used(coding, 6), Used(XMLDocument.CodingData, XMLDocument.CodingDataCount));
            Assert.Equal(Used(function, 3), Used(XMLDocument.FunctionData[0], XMLDocument.FunctionDataCount[0]));
            Assert.Equal(Used(music, 3), Used(XMLDocument.MusicData, XMLDocument.MusicDataCount));
        }

        [Fact]
        public async Task CardFile_KeepsTheLengthAndTempoOfARest()
        {
            XMLDocument.CodingData = Rows(Constants.CARD_START, Constants.CARD_STOP); XMLDocument.CodingDataCount = 2;
            XMLDocument.FunctionDataCount[0] = XMLDocument.FunctionDataCount[1] = 0;
            XMLDocument.MusicData = Rows(Constants.CARD_MUSICSTOP, 5113, Constants.CARD_MUSICSTOP); XMLDocument.MusicDataCount = 3;

            XMLDocument.SaveCardCodingXmlDocument("Card Coding", new string[] { file, null }, "2026-12-14 10:00:00");
            XMLDocument.MusicData = new ushort[200][]; XMLDocument.MusicDataCount = 0;
            Assert.True(XMLDocument.ReadCardCodingXmlDocument("Card Coding", file));
            Assert.True(await Commands.SetMusicNote());

            // The rest keeps the 3 and 0x78 it was saved with, and SetMusicNote then sends them in
            // its record.
            Assert.Equal(new ushort[] { 5113, 0, 0, 3, 0x78 }, XMLDocument.MusicData[1]);
            Assert.Equal(new byte[] { 0x0F, 0xD3, 0, 0, 3, 0x78 }, SentOnce()[13..19]);
        }

        [Fact]
        public void MusicFile_OpensTheSavedTune()
        {
            ushort[][] music = Rows(0x1040, 5111, 0x0FC0);
            XMLDocument.MusicData = music; XMLDocument.MusicDataCount = 3;

            XMLDocument.SaveMusicCodingXmlDocument("Music Coding", new string[] { file, null }, "2026-12-14 10:00:00");
            XMLDocument.MusicData = new ushort[200][]; XMLDocument.MusicDataCount = 0;

            Assert.True(XMLDocument.ReadMusicCodingXmlDocument("Music Coding", file));
            Assert.Equal(Used(music, 3), Used(XMLDocument.MusicData, XMLDocument.MusicDataCount));
        }

        [Fact]
        public void DrawingFile_OpensTheSavedDrawingAndIsRefusedAsAnotherKind()
        {
            ushort[][] drawing = Rows(Constants.CARD_START, 4094, 4074, 4033, Constants.CARD_STOP);
            XMLDocument.DrawingData = drawing; XMLDocument.DrawingDataCount = 5;

            XMLDocument.SaveDrawingXmlDocument("Drawing", new string[] { file, null }, "2026-12-14 10:00:00");
            XMLDocument.DrawingData = new ushort[200][]; XMLDocument.DrawingDataCount = 0;
            // One coding row is set up so the check after the refused Read can show that the
            // program was left unchanged.
            XMLDocument.CodingData = Rows(Constants.CARD_START); XMLDocument.CodingDataCount = 1;

            // A drawing file is refused by the card-coding reader, which returns false and leaves
            // CodingDataCount at 1.
            Assert.False(XMLDocument.ReadCardCodingXmlDocument("Card Coding", file));
            Assert.Equal(1, XMLDocument.CodingDataCount);
            Assert.True(XMLDocument.ReadDrawingXmlDocument("Drawing", file));
            Assert.Equal(Used(drawing, 5), Used(XMLDocument.DrawingData, XMLDocument.DrawingDataCount));
        }

        [Fact]
        public void ButtonCodingFile_OpensTheSavedProgram()
        {
            ushort[][] buttons = Rows(4005, 4017, 4027, 4006);
            XMLDocument.ButtonCodingData = buttons; XMLDocument.ButtonCodingDataCount = 4;

            XMLDocument.SaveButtonCodingXmlDocument("Button Coding", new string[] { file, null }, "2026-12-14 10:00:00");
            XMLDocument.ButtonCodingData = new ushort[200][]; XMLDocument.ButtonCodingDataCount = 0;

            Assert.True(XMLDocument.ReadButtonCodingXmlDocument("Button Coding", file));
            Assert.Equal(Used(buttons, 4), Used(XMLDocument.ButtonCodingData, XMLDocument.ButtonCodingDataCount));
        }

        [Fact]
        public void CardFileNames_GiveTheirCodesBothWays()
        {
            foreach (string card in Constants.FileCardCodingCardList)
            {
                // The second part of each file name, split at '-', is the card code.
                // GetCardFilePath and GetDataCollectionModelFile must lead back to the same path.
                ushort code = XMLDocument.GetDataCollectionModelOidCode(new XMLDocument.DataCollectionModel { Path = new Uri(card) });
                Assert.Equal(Path.GetFileName(card).Split('-')[1], code.ToString());
                Assert.Equal(code.ToString(), Path.GetFileName(Commands.GetCardFilePath(code)).Split('-')[1]);
                Assert.Equal(new Uri(Commands.GetCardFilePath(code)), XMLDocument.GetDataCollectionModelFile(code).Path);
            }
            // The path of the add card maps to code 0.
            Assert.Equal(0, XMLDocument.GetDataCollectionModelOidCode(new XMLDocument.DataCollectionModel { Path = new Uri(Constants.CardCodingAddCard) }));
        }

        [Fact]
        public void PythonExport_HoldsTheLengthAndOneRowPerCard()
        {
            XMLDocument.CodingData = Rows(Constants.CARD_START, 4005, 5110, Constants.CARD_STOP);
            XMLDocument.CodingDataCount = 4;

            XMLDocument.SaveCardCodingToPythonFile("CardCoding", file);

            string script = File.ReadAllText(file);
            // The header line matches the first 7 bytes of the frame that SetCoding sends for the
            // same four cards.
            Assert.Contains("Mandatory = bytearray([0xA1, 0, 0, 0xC1, 0, 31, 1])", script);
            Assert.Equal(4, script.Split('\n').Count(line => line.StartsWith("\t\t\t[0x")));
            Assert.Contains("[0x0F, 0xA5, 0x03, 0xE8, 0x00, 0x06],", script);
            // Card 5110 is written as 0x0F 0xD3 with 0x00 where the rest 5113 had 3.
            Assert.Contains("[0x0F, 0xD3, 0x00, 0x00, 0x00, 0x78],", script);
            // The last row has no trailing comma; it is followed by a tab and a comment.
            Assert.Contains("[0x0F, 0xA2, 0x00, 0x00, 0x00, 0x00]\t#", script);
        }

        [Fact]
        public void PythonExports_ReportAFileThatCannotBeWritten()
        {
            // The folder in this path does not exist, so opening the file fails.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "program.py");
            XMLDocument.CodingData = Rows(Constants.CARD_START, Constants.CARD_STOP); XMLDocument.CodingDataCount = 2;
            XMLDocument.MusicData = Rows(0x1040); XMLDocument.MusicDataCount = 1;
            XMLDocument.DrawingData = Rows(Constants.CARD_START, Constants.CARD_STOP); XMLDocument.DrawingDataCount = 2;
            XMLDocument.ButtonCodingData = Rows(4005); XMLDocument.ButtonCodingDataCount = 1;

            // Each of the four exports lets DirectoryNotFoundException through to the caller
            // instead of catching it.
            Assert.Throws<DirectoryNotFoundException>(() => XMLDocument.SaveCardCodingToPythonFile("CardCoding", missing));
            Assert.Throws<DirectoryNotFoundException>(() => XMLDocument.SaveMusicCodingToPythonFile("MusicCoding", missing));
            Assert.Throws<DirectoryNotFoundException>(() => XMLDocument.SaveDrawingToPythonFile("Drawing", missing));
            Assert.Throws<DirectoryNotFoundException>(() => XMLDocument.SaveButtonCodingToPythonFile("ButtonCoding", missing));
        }
    }
}
