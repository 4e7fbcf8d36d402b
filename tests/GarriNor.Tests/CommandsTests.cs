/*
 * Checks the exact bytes each command writes to the write characteristic, and the option each
 * write uses. Every frame starts with a 7-byte header whose byte 5 is the frame's total length.
 * After the header comes one 6-byte record per row. Card records begin with the card code as two
 * big-endian bytes, so card 4005 (0x0FA5) appears as 0x0F 0xA5. The row data comes from Rows,
 * which fills each card with its default values.
 */
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Xunit;

namespace GarriNor.Tests
{
    /// <summary>
    /// What each Play, Stop and closing sends to the robot.
    /// </summary>
    public class CommandsTests : RobotTestBase
    {
        [Fact]
        public async Task CardProgramPlay_SendsHeaderAndOneRecordPerCard()
        {
            // Only the first CodingDataCount rows are sent; the other slots that Rows allocates
            // stay null.
            XMLDocument.CodingData = Rows(Constants.CARD_START, 4005, 4017, Constants.CARD_STOP);
            XMLDocument.CodingDataCount = 4;

            Assert.True(await Commands.SetCoding());

            byte[] sent = SentOnce();
            // Byte 5 is the frame length. Here 31 = 7 header bytes + 4 cards × 6 bytes, so the
            // frame has exactly one record per card.
            Assert.Equal(new byte[] { 0xA1, 0, 0, 0xC1, 0, 31, 0x01 }, sent[..7]);
            Assert.Equal(31, sent.Length);
            Assert.Equal(new byte[] { 0x0F, 0xA1, 0, 0, 0, 0 }, sent[7..13]);
            Assert.Equal(new byte[] { 0x0F, 0xA5, 0x03, 0xE8, 0x00, 0x06 }, sent[13..19]);
            Assert.Equal(new byte[] { 0x0F, 0xB1, 0x03, 0xE8, 0x00, 0x5A }, sent[19..25]);
            Assert.Equal(new byte[] { 0x0F, 0xA2, 0, 0, 0, 0 }, sent[25..31]);
        }

        [Fact]
        public async Task CardProgramPlay_ReportsARefusedWrite()
        {
            XMLDocument.CodingData = Rows(Constants.CARD_START, Constants.CARD_STOP);
            XMLDocument.CodingDataCount = 2;
            // When the write characteristic answers AccessDenied, SetCoding returns false instead
            // of throwing.
            Robot.Status = GattCommunicationStatus.AccessDenied;

            Assert.False(await Commands.SetCoding());
        }

        [Theory]
        [InlineData(0, Constants.CARD_FUNCTION1, 0xF1)]
        [InlineData(1, Constants.CARD_FUNCTION2, 0xF2)]
        public async Task FunctionPlay_SendsTheFunctionTaggedByIndex(ushort index, ushort functionCard, byte tag)
        {
            // The index picks both the FunctionData slot and the tag in header byte 6: 0 gives
            // 0xF1 and 1 gives 0xF2. The length is 25 = 7 + 3 × 6.
            XMLDocument.FunctionData[index] = Rows(functionCard, 4005, functionCard);
            XMLDocument.FunctionDataCount[index] = 3;

            Assert.True(await Commands.SetFunction(index));

            byte[] sent = SentOnce();
            Assert.Equal(new byte[] { 0xA2, 0, 0, 0xC1, 0, 25, tag }, sent[..7]);
            // Byte 8 is the second byte of the first record, which is the low byte of the function
            // card's code.
            Assert.Equal((byte)(functionCard & 0xFF), sent[8]);
            Assert.Equal(new byte[] { 0x0F, 0xA5, 0x03, 0xE8, 0x00, 0x06 }, sent[13..19]);
        }

        [Fact]
        public async Task MusicPlay_SendsNotesAndRestsAsTheRestCode()
        {
            // 0x1040 is a note and 5113 a rest, which is what the test name says these codes are.
            XMLDocument.MusicData = Rows(0x1040, 5113);
            XMLDocument.MusicDataCount = 2;

            Assert.True(await Commands.SetMusicNote());

            byte[] sent = SentOnce();
            Assert.Equal(new byte[] { 0xA3, 0xA3, 0, 0xC1, 0, 19, 0x01 }, sent[..7]);
            // A note record starts with the note code's own bytes, 0x10 0x40, not with 0x0F.
            Assert.Equal(new byte[] { 0x10, 0x40, 0, 37, 3, 0x78 }, sent[7..13]);
            // The rest 5113 is not sent as its own two bytes but as 0x0F 0xD3. Its last two bytes,
            // 3 and 0x78, come from its default row.
            Assert.Equal(new byte[] { 0x0F, 0xD3, 0, 0, 3, 0x78 }, sent[13..19]);
        }

        [Fact]
        public async Task DrawingAndButtonCodingPlay_SendTheirOwnRows()
        {
            XMLDocument.DrawingData = Rows(Constants.CARD_START, 4094, 4074, Constants.CARD_STOP);
            XMLDocument.DrawingDataCount = 4;
            XMLDocument.ButtonCodingData = Rows(4005, 4018);
            XMLDocument.ButtonCodingDataCount = 2;

            Assert.True(await Commands.SetDrawing());
            Assert.True(await Commands.SetButtonCoding());

            // Each command writes once, so the writes are numbered in call order: 0 is the drawing
            // and 1 is the button program.
            byte[] drawing = Robot.Written[0].Value;
            Assert.Equal(new byte[] { 0xA1, 0, 0, 0xC1, 0, 31, 0x01 }, drawing[..7]);
            Assert.Equal(new byte[] { 0x0F, 0xFE, 0, 0, 0, 0 }, drawing[13..19]);
            Assert.Equal(new byte[] { 0x0F, 0xEA, 0x03, 0xE8, 0x00, 0x0F }, drawing[19..25]);
            byte[] button = Robot.Written[1].Value;
            // Length 19 = 7 + 2 × 6. Card 4018 (0x0FB2) is the second record.
            Assert.Equal(new byte[] { 0xA1, 0, 0, 0xC1, 0, 19, 0x01 }, button[..7]);
            Assert.Equal(new byte[] { 0x0F, 0xB2, 0x03, 0xE8, 0x00, 0x5A }, button[13..19]);
        }

        [Fact]
        public async Task LineTracingStopCloseAndReboot_SendTheirFrames()
        {
            Assert.True(await Commands.SetLineTracing(1));
            Assert.True(await Commands.SetLineTracing(0));
            Assert.True(await Commands.SetPause());
            Assert.True(await Commands.SetPauseToStepper());
            Assert.True(await Commands.SetReboot());

            // These frames have no records, so all five are 7 bytes long. The byte at index 6
            // carries the argument, here 1 and then 0 for SetLineTracing.
            Assert.Equal(new byte[] { 0xA4, 0, 0, 0xC1, 0, 7, 1 }, Robot.Written[0].Value);
            Assert.Equal(new byte[] { 0xA4, 0, 0, 0xC1, 0, 7, 0 }, Robot.Written[1].Value);
            Assert.Equal(new byte[] { 0xA0, 0, 0, 0xC1, 0, 7, 0 }, Robot.Written[2].Value);
            // SetPauseToStepper differs from SetPause only in byte 3, 0xC0, and it is written
            // without a response. SetReboot is written with a response.
            Assert.Equal(new byte[] { 0xA0, 0, 0, 0xC0, 0, 7, 0 }, Robot.Written[3].Value);
            Assert.Equal(GattWriteOption.WriteWithoutResponse, Robot.Written[3].Option);
            Assert.Equal(new byte[] { 0xC0, 0, 0, 0xC2, 0, 7, 2 }, Robot.Written[4].Value);
            Assert.Equal(GattWriteOption.WriteWithResponse, Robot.Written[4].Option);
        }
    }
}
