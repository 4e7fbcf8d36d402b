/*
 * Holds the app's shared fixed values: GATT parameters and UUIDs for a locally hosted service with
 * operand, operator and result characteristics, the UUIDs of a second service with separate read
 * and write characteristics, HRESULT error codes, a card-code table with matching display names,
 * and image paths for the card, music and drawing screens. Every member is static and set once
 * when the type initializes, with initializers running top to bottom. A field that reads another
 * field, such as a path built on ApplicationPath or a group array built from the category lists,
 * must therefore stay below the fields it reads.
 */
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GarriNor
{
    /// <summary>
    /// All members are static and read through the type name. The class holds no instance state, so
    /// there is no reason to create an instance.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Operand writes accept both acknowledged and unacknowledged writes, and Plain protection
        /// asks for no pairing or encryption. This is one shared mutable object, so any change to
        /// its properties is seen by every later reader of the field.
        /// </summary>
        public static readonly GattLocalCharacteristicParameters gattOperandParameters = new GattLocalCharacteristicParameters
        {
            CharacteristicProperties = GattCharacteristicProperties.Write | GattCharacteristicProperties.WriteWithoutResponse,
            WriteProtectionLevel = GattProtectionLevel.Plain,
            UserDescription = "Operand Characteristic"
        };

        /// <summary>
        /// Operator writes use the same write modes and protection as the operand parameters. Only
        /// the user description differs, and that is what tells the two apart when both are listed
        /// on the device.
        /// </summary>
        public static readonly GattLocalCharacteristicParameters gattOperatorParameters = new GattLocalCharacteristicParameters
        {
            CharacteristicProperties = GattCharacteristicProperties.Write | GattCharacteristicProperties.WriteWithoutResponse,
            WriteProtectionLevel = GattProtectionLevel.Plain,
            UserDescription = "Operator Characteristic"
        };

        /// <summary>
        /// Result is readable and can push notifications but has no write property. Clients receive
        /// values through a read or a subscription, never by writing.
        /// </summary>
        public static readonly GattLocalCharacteristicParameters gattResultParameters = new GattLocalCharacteristicParameters
        {
            CharacteristicProperties = GattCharacteristicProperties.Notify | GattCharacteristicProperties.Read,
            WriteProtectionLevel = GattProtectionLevel.Plain,
            UserDescription = "Result Characteristic"
        };

        // UUIDs
        public static readonly Guid CalcServiceUuid = Guid.Parse("caecface-e1d9-11e6-bf01-fe55135034f0");
        /// <summary>
        /// The four characteristic UUIDs share one prefix and differ only in their final digit (f1
        /// to f4). Op1 and Op2 have no parameter object of their own; gattOperandParameters is the
        /// only operand parameter set defined here.
        /// </summary>
        public static readonly Guid Op1CharacteristicUuid = Guid.Parse("caec2ebc-e1d9-11e6-bf01-fe55135034f1");
        public static readonly Guid Op2CharacteristicUuid = Guid.Parse("caec2ebc-e1d9-11e6-bf01-fe55135034f2");
        public static readonly Guid OperatorCharacteristicUuid = Guid.Parse("caec2ebc-e1d9-11e6-bf01-fe55135034f3");
        public static readonly Guid ResultCharacteristicUuid = Guid.Parse("caec2ebc-e1d9-11e6-bf01-fe55135034f4");

        //bluetooth stuff

        public static readonly string serviceUUIDString = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        /// <summary>
        /// Parsed from serviceUUIDString so the string form and the Guid form cannot drift apart. A
        /// change to the string changes both.
        /// </summary>
        public static readonly Guid serviceUUID = Guid.Parse(serviceUUIDString);
        /// <summary>
        /// The read and write characteristics differ from the service UUID only in the first group
        /// (0003 for read, 0002 for write). A read-write mix-up therefore shows only in that one
        /// group.
        /// </summary>
        public static readonly Guid readCharacteristic = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        public static readonly Guid writeCharacteristic = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");

        // error code
        public static readonly int E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED = unchecked((int)0x80650003);
        /// <summary>
        /// Each code is a hex literal above int.MaxValue. The unchecked cast stores its bit pattern
        /// as a negative int, the signed form an int HResult takes, so a direct equality test with
        /// such a value matches.
        /// </summary>
        public static readonly int E_BLUETOOTH_ATT_INVALID_PDU = unchecked((int)0x80650004);
        public static readonly int E_ACCESSDENIED = unchecked((int)0x80070005);
        public static readonly int E_DEVICE_NOT_AVAILABLE = unchecked((int)0x800710DF); // HRESULT_FROM_WIN32(ERROR_DEVICE_NOT_AVAILABLE)

        // receive data size
        public static readonly int GATT_MTU_DATA_SIZE = 160;

        //Base Path
        public static readonly string ApplicationPath = System.IO.Directory.GetCurrentDirectory();

        /// <summary>
        /// Card codes, indexed in step with CardName. There are 70 entries in each array, and index
        /// i here names CardName[i]; for example, OidCode[36] is 4060 and CardName[36] is "Sound".
        /// Inserting or reordering a code without the same change in CardName shifts every later
        /// name onto the wrong code.
        /// </summary>
        public static readonly ushort[] OidCode = new ushort[] {
            4001,4002,4006,4005,4028,4017,4018,4027,//0-7
            4074,4078,4082,4086,4073,4077,4081,4085,
            4031,4033,4035,4037,4039,4041,4043,4045,
            4047,4049,4051,4054,4053,
            4055,4056,4057,4059,4058,4066,4065,
            4060,4063,
            4069,4064,4070,
            4094,4093,4092,
            4160,4161,4100,4032,4102,4034,4104,4036,
            4038,4107,4040,4109,4042,4111,4044,
            4046,4114,4048,4116,4050,4052,
            5110,5111,5113,5115,5117
        };

        /// <summary>
        /// Display names in the same order as OidCode. A name is found by locating a code's index
        /// in OidCode and reading the same index here. For example, code 4005 sits at index 3,
        /// which gives "Move Forward", while 4006 at index 2 gives "Move Backward".
        /// </summary>
        public static readonly string[] CardName = new string[] { "Coding Start", "Coding End", "Move Backward", "Move Forward", "Pause", "Turn Right", "Turn Left", "U-Turn", "Turn Left 15", "Turn Left 30", "Turn Left 60", "Turn Left 90", "Turn Right 15", "Turn Right 30", "Turn Right 60", "Turn Right 90", "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Rest", "Insert", "Delete", "Function 1", "Tilt", "Grid", "Light", "Line Tracing", "Repeat End", "Repeat Start", "Sound", "Speaking", "Addition", "Function 2", "Subtraction", "Circle", "Square ", "Triangle", "La (A3)", "Ti♭(B♭3)", "Ti (B3)", "Do (C4)", "Do♯ (C♯4)", "Re (D4)", "Re♯ (D♯4)", "Mi (E4)", "Fa (F4)", "Fa♯ (F♯4)", "Sol (G4)", "Sol♯ (G♯4)", "La (A4)", "La♯ (A♯4)", "Ti (B4)", "Do (C5)", "Re♭(D♭5)", "Re (D5)", "Mi♭(E♭5)", "Mi (E5)", "Fa (F5)", "Whole Rest", "Half Rest", "Quarter Rest", "Eighth Rest", "Sixteenth Rest" };

        /// <summary>
        /// Eight distinct category tags numbered 0 through 7. They are static readonly rather than
        /// const, so they cannot appear as switch case labels. Callers read the current field value
        /// at run time instead of a copy built in at compile time.
        /// </summary>
        public static readonly ushort CARD_DEFAULT = 0;
        public static readonly ushort CARD_MUSICNOTE = 1;
        public static readonly ushort CARD_MOVE = 2;
        public static readonly ushort CARD_TURN = 3;
        public static readonly ushort CARD_TURNANGLE = 4;
        public static readonly ushort CARD_FUNCTION = 5;

        /// <summary>
        /// CARD_SOUND and CARD_MUSICREST continue the numbering at 6 and 7. A new tag should take 8
        /// to keep every tag value unique.
        /// </summary>
        public static readonly ushort CARD_SOUND = 6;
        public static readonly ushort CARD_MUSICREST = 7;

        /// <summary>
        /// Card codes that open and close a sequence: the main program runs from the start card to
        /// the stop card, the sound card opens and closes the music sub-program, and each function
        /// card opens and closes its own function (4055 function 1, 4064 function 2).
        /// </summary>
        public const ushort CARD_START = 4001;
        /// <summary>
        /// Unlike the readonly tags above, these are const. They can serve as switch case labels,
        /// but their values are built into every caller at compile time, so a changed value needs
        /// those callers rebuilt.
        /// </summary>
        public const ushort CARD_STOP = 4002;
        public const ushort CARD_MUSICSTOP = 4060;
        public const ushort CARD_FUNCTION1 = 4055;
        public const ushort CARD_FUNCTION2 = 4064;

        /// <summary>
        /// Every path here starts with ApplicationPath, read once from the process's current
        /// working directory when this type initializes. A later change of working directory does
        /// not move these paths. ApplicationPath is declared above this line, which is required: a
        /// path initialized before it would concatenate a null and start at "/Images".
        /// </summary>
        public static readonly string[] FileCardCodingCardList = new[]
        {
            ApplicationPath + "/Images/Cards/All/default-4001-start.png",
            ApplicationPath + "/Images/Cards/All/default-4002-stop.png",
            ApplicationPath + "/Images/Cards/All/motion-4005-moveforward.png",
            ApplicationPath + "/Images/Cards/All/motion-4006-movebackward.png",
            ApplicationPath + "/Images/Cards/All/motion-4017-turnright.png",
            ApplicationPath + "/Images/Cards/All/motion-4018-turnleft.png",
            ApplicationPath + "/Images/Cards/All/motion-4027-uturn.png",
            ApplicationPath + "/Images/Cards/All/motion-4028-pause.png",
            ApplicationPath + "/Images/Cards/All/music-4060-sound.png",
            ApplicationPath + "/Images/Cards/All/music-4160-la.png",
            ApplicationPath + "/Images/Cards/All/music-4100-si.png",
            ApplicationPath + "/Images/Cards/All/music-4032-do.png",
            ApplicationPath + "/Images/Cards/All/music-4034-re.png",
            ApplicationPath + "/Images/Cards/All/music-4036-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4038-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4040-sol.png",
            ApplicationPath + "/Images/Cards/All/music-4042-la.png",
            ApplicationPath + "/Images/Cards/All/music-4044-si.png",
            ApplicationPath + "/Images/Cards/All/music-4046-do.png",
            ApplicationPath + "/Images/Cards/All/music-4048-re.png",
            ApplicationPath + "/Images/Cards/All/music-4050-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4052-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4051-rest.png",
            ApplicationPath + "/Images/Cards/All/music-4065-repeatstart.png",
            ApplicationPath + "/Images/Cards/All/music-4066-repeatend.png",
            ApplicationPath + "/Images/Cards/All/music-5110-whole.png",
            ApplicationPath + "/Images/Cards/All/music-5111-half.png",
            ApplicationPath + "/Images/Cards/All/music-5113-quarter.png",
            ApplicationPath + "/Images/Cards/All/music-5115-eighth.png",
            ApplicationPath + "/Images/Cards/All/music-5117-sixteenth.png",
            ApplicationPath + "/Images/Cards/All/music-4161-siflat.png",
            ApplicationPath + "/Images/Cards/All/music-4102-dosharp.png",
            ApplicationPath + "/Images/Cards/All/music-4104-resharp.png",
            ApplicationPath + "/Images/Cards/All/music-4107-fasharp.png",
            ApplicationPath + "/Images/Cards/All/music-4109-solsharp.png",
            ApplicationPath + "/Images/Cards/All/music-4111-lasharp.png",
            ApplicationPath + "/Images/Cards/All/music-4114-reflat.png",
            ApplicationPath + "/Images/Cards/All/music-4116-miflat.png",
            ApplicationPath + "/Images/Cards/All/number-4031-zero.png",
            ApplicationPath + "/Images/Cards/All/number-4033-one.png",
            ApplicationPath + "/Images/Cards/All/number-4035-two.png",
            ApplicationPath + "/Images/Cards/All/number-4037-three.png",
            ApplicationPath + "/Images/Cards/All/number-4039-four.png",
            ApplicationPath + "/Images/Cards/All/number-4041-five.png",
            ApplicationPath + "/Images/Cards/All/number-4043-six.png",
            ApplicationPath + "/Images/Cards/All/number-4045-seven.png",
            ApplicationPath + "/Images/Cards/All/number-4047-eight.png",
            ApplicationPath + "/Images/Cards/All/number-4049-nine.png",
            ApplicationPath + "/Images/Cards/All/math-4069-plus.png",
            ApplicationPath + "/Images/Cards/All/math-4070-minus.png",
            ApplicationPath + "/Images/Cards/All/tool-4055-function1.png",
            ApplicationPath + "/Images/Cards/All/tool-4064-function2.png",
            ApplicationPath + "/Images/Cards/All/tool-4056-tilt.png",
            ApplicationPath + "/Images/Cards/All/tool-4057-grid.png",
            ApplicationPath + "/Images/Cards/All/tool-4058-linetracing.png",
            ApplicationPath + "/Images/Cards/All/tool-4059-light.png",
            ApplicationPath + "/Images/Cards/All/tool-4063-speaking.png",
            ApplicationPath + "/Images/Cards/All/tool-4065-repeatstart.png",            
            ApplicationPath + "/Images/Cards/All/tool-4066-repeatend.png",
            ApplicationPath + "/Images/Cards/All/motion-4074-turnleft15.png",
            ApplicationPath + "/Images/Cards/All/motion-4078-turnleft30.png",
            ApplicationPath + "/Images/Cards/All/motion-4082-turnleft60.png",
            ApplicationPath + "/Images/Cards/All/motion-4086-turnleft90.png",
            ApplicationPath + "/Images/Cards/All/motion-4073-turnright15.png",
            ApplicationPath + "/Images/Cards/All/motion-4077-turnright30.png",
            ApplicationPath + "/Images/Cards/All/motion-4081-turnright60.png",
            ApplicationPath + "/Images/Cards/All/motion-4085-turnright90.png",
            ApplicationPath + "/Images/Cards/All/shape-4092-triangle.png",
            ApplicationPath + "/Images/Cards/All/shape-4093-square.png",
            ApplicationPath + "/Images/Cards/All/shape-4094-circle.png"
        };

        /// <summary>
        /// The default tab offers 15 cards: start, stop, five basic motions and the eight notes
        /// from do (4032) to the upper do (4046). Pause and the angle turns live only in the motion
        /// list.
        /// </summary>
        public static readonly string[] FileCardCodingCategoryDefault = new[]
        {
            ApplicationPath + "/Images/Cards/All/default-4001-start.png",
            ApplicationPath + "/Images/Cards/All/default-4002-stop.png",
            ApplicationPath + "/Images/Cards/All/motion-4005-moveforward.png",
            ApplicationPath + "/Images/Cards/All/motion-4006-movebackward.png",
            ApplicationPath + "/Images/Cards/All/motion-4017-turnright.png",
            ApplicationPath + "/Images/Cards/All/motion-4018-turnleft.png",
            ApplicationPath + "/Images/Cards/All/motion-4027-uturn.png",
            ApplicationPath + "/Images/Cards/All/music-4032-do.png",
            ApplicationPath + "/Images/Cards/All/music-4034-re.png",
            ApplicationPath + "/Images/Cards/All/music-4036-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4038-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4040-sol.png",
            ApplicationPath + "/Images/Cards/All/music-4042-la.png",
            ApplicationPath + "/Images/Cards/All/music-4044-si.png",
            ApplicationPath + "/Images/Cards/All/music-4046-do.png"
        };

        /// <summary>
        /// Nine tool cards, including both function cards and the tool versions of repeat start and
        /// end. These are different files from the music repeat images despite sharing the codes
        /// 4065 and 4066.
        /// </summary>
        public static readonly string[] FileCardCodingCategoryTool = new[]
        {
            ApplicationPath + "/Images/Cards/All/tool-4055-function1.png",
            ApplicationPath + "/Images/Cards/All/tool-4064-function2.png",
            ApplicationPath + "/Images/Cards/All/tool-4056-tilt.png",
            ApplicationPath + "/Images/Cards/All/tool-4057-grid.png",
            ApplicationPath + "/Images/Cards/All/tool-4058-linetracing.png",
            ApplicationPath + "/Images/Cards/All/tool-4059-light.png",
            ApplicationPath + "/Images/Cards/All/tool-4063-speaking.png",
            ApplicationPath + "/Images/Cards/All/tool-4065-repeatstart.png",
            ApplicationPath + "/Images/Cards/All/tool-4066-repeatend.png"
        };

        /// <summary>
        /// The music tab list starts with the sound card (4060), which opens and closes the music
        /// sub-program. It then lists naturals, repeats and note lengths, 21 entries in all.
        /// </summary>
        public static readonly string[] FileCardCodingCategoryMusic = new[]
        {
            ApplicationPath + "/Images/Cards/All/music-4060-sound.png",
            ApplicationPath + "/Images/Cards/All/music-4160-la.png",
            ApplicationPath + "/Images/Cards/All/music-4100-si.png",
            ApplicationPath + "/Images/Cards/All/music-4032-do.png",
            ApplicationPath + "/Images/Cards/All/music-4034-re.png",
            ApplicationPath + "/Images/Cards/All/music-4036-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4038-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4040-sol.png",
            ApplicationPath + "/Images/Cards/All/music-4042-la.png",
            ApplicationPath + "/Images/Cards/All/music-4044-si.png",
            ApplicationPath + "/Images/Cards/All/music-4046-do.png",
            ApplicationPath + "/Images/Cards/All/music-4048-re.png",
            ApplicationPath + "/Images/Cards/All/music-4050-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4052-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4065-repeatstart.png",
            ApplicationPath + "/Images/Cards/All/music-4066-repeatend.png",
            ApplicationPath + "/Images/Cards/All/music-5110-whole.png",
            ApplicationPath + "/Images/Cards/All/music-5111-half.png",
            ApplicationPath + "/Images/Cards/All/music-5113-quarter.png",
            ApplicationPath + "/Images/Cards/All/music-5115-eighth.png",
            ApplicationPath + "/Images/Cards/All/music-5117-sixteenth.png"
        };

        /// <summary>
        /// Motion includes pause, the eight fixed-angle turns and the three shape cards, 17
        /// entries. It leaves out start and stop, which only the default tab and the full list
        /// carry.
        /// </summary>
        public static readonly string[] FileCardCodingCategoryMotion = new[]
        {
            ApplicationPath + "/Images/Cards/All/motion-4005-moveforward.png",
            ApplicationPath + "/Images/Cards/All/motion-4006-movebackward.png",
            ApplicationPath + "/Images/Cards/All/motion-4017-turnright.png",
            ApplicationPath + "/Images/Cards/All/motion-4018-turnleft.png",
            ApplicationPath + "/Images/Cards/All/motion-4027-uturn.png",
            ApplicationPath + "/Images/Cards/All/motion-4028-pause.png",
            ApplicationPath + "/Images/Cards/All/motion-4074-turnleft15.png",
            ApplicationPath + "/Images/Cards/All/motion-4078-turnleft30.png",
            ApplicationPath + "/Images/Cards/All/motion-4082-turnleft60.png",
            ApplicationPath + "/Images/Cards/All/motion-4086-turnleft90.png",
            ApplicationPath + "/Images/Cards/All/motion-4073-turnright15.png",
            ApplicationPath + "/Images/Cards/All/motion-4077-turnright30.png",
            ApplicationPath + "/Images/Cards/All/motion-4081-turnright60.png",
            ApplicationPath + "/Images/Cards/All/motion-4085-turnright90.png",
            ApplicationPath + "/Images/Cards/All/shape-4092-triangle.png",
            ApplicationPath + "/Images/Cards/All/shape-4093-square.png",
            ApplicationPath + "/Images/Cards/All/shape-4094-circle.png"
        };

        /// <summary>
        /// Ten digit cards followed by the plus and minus cards, 12 entries. The drawing number
        /// list below stops after the digits.
        /// </summary>
        public static readonly string[] FileCardCodingCategoryNumber = new[]
        {
            ApplicationPath + "/Images/Cards/All/number-4031-zero.png",
            ApplicationPath + "/Images/Cards/All/number-4033-one.png",
            ApplicationPath + "/Images/Cards/All/number-4035-two.png",
            ApplicationPath + "/Images/Cards/All/number-4037-three.png",
            ApplicationPath + "/Images/Cards/All/number-4039-four.png",
            ApplicationPath + "/Images/Cards/All/number-4041-five.png",
            ApplicationPath + "/Images/Cards/All/number-4043-six.png",
            ApplicationPath + "/Images/Cards/All/number-4045-seven.png",
            ApplicationPath + "/Images/Cards/All/number-4047-eight.png",
            ApplicationPath + "/Images/Cards/All/number-4049-nine.png",
            ApplicationPath + "/Images/Cards/All/math-4069-plus.png",
            ApplicationPath + "/Images/Cards/All/math-4070-minus.png",
        };

        /// <summary>
        /// Same entries and order as FileCardCodingCategoryMusic minus its leading sound card, 20
        /// entries. An index here is one less than the same card's index there.
        /// </summary>
        public static readonly string[] FileMusicCodingCategoryDefault = new[]
        {
            ApplicationPath + "/Images/Cards/All/music-4160-la.png",
            ApplicationPath + "/Images/Cards/All/music-4100-si.png",
            ApplicationPath + "/Images/Cards/All/music-4032-do.png",
            ApplicationPath + "/Images/Cards/All/music-4034-re.png",
            ApplicationPath + "/Images/Cards/All/music-4036-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4038-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4040-sol.png",
            ApplicationPath + "/Images/Cards/All/music-4042-la.png",
            ApplicationPath + "/Images/Cards/All/music-4044-si.png",
            ApplicationPath + "/Images/Cards/All/music-4046-do.png",
            ApplicationPath + "/Images/Cards/All/music-4048-re.png",
            ApplicationPath + "/Images/Cards/All/music-4050-mi.png",
            ApplicationPath + "/Images/Cards/All/music-4052-fa.png",
            ApplicationPath + "/Images/Cards/All/music-4065-repeatstart.png",
            ApplicationPath + "/Images/Cards/All/music-4066-repeatend.png",
            ApplicationPath + "/Images/Cards/All/music-5110-whole.png",
            ApplicationPath + "/Images/Cards/All/music-5111-half.png",
            ApplicationPath + "/Images/Cards/All/music-5113-quarter.png",
            ApplicationPath + "/Images/Cards/All/music-5115-eighth.png",
            ApplicationPath + "/Images/Cards/All/music-5117-sixteenth.png"
        };

        /// <summary>
        /// The eight sharp and flat notes. These also appear in the full card list, where they
        /// occupy positions 30 through 37.
        /// </summary>
        public static readonly string[] FileMusicCodingCategoryFlatSharp = new[]
        {
            ApplicationPath + "/Images/Cards/All/music-4161-siflat.png",
            ApplicationPath + "/Images/Cards/All/music-4102-dosharp.png",
            ApplicationPath + "/Images/Cards/All/music-4104-resharp.png",
            ApplicationPath + "/Images/Cards/All/music-4107-fasharp.png",
            ApplicationPath + "/Images/Cards/All/music-4109-solsharp.png",
            ApplicationPath + "/Images/Cards/All/music-4111-lasharp.png",
            ApplicationPath + "/Images/Cards/All/music-4114-reflat.png",
            ApplicationPath + "/Images/Cards/All/music-4116-miflat.png"
        };

        /// <summary>
        /// The drawing default tab has nine entries: start, stop, the three shapes and the four
        /// left-turn angle cards.
        /// </summary>
        public static readonly string[] FileDrawingCategoryDefault = new[]
        {
            ApplicationPath + "/Images/Cards/All/default-4001-start.png",
            ApplicationPath + "/Images/Cards/All/default-4002-stop.png",
            ApplicationPath + "/Images/Cards/All/shape-4092-triangle.png",
            ApplicationPath + "/Images/Cards/All/shape-4093-square.png",
            ApplicationPath + "/Images/Cards/All/shape-4094-circle.png",
            ApplicationPath + "/Images/Cards/All/motion-4074-turnleft15.png",
            ApplicationPath + "/Images/Cards/All/motion-4078-turnleft30.png",
            ApplicationPath + "/Images/Cards/All/motion-4082-turnleft60.png",
            ApplicationPath + "/Images/Cards/All/motion-4086-turnleft90.png"
        };

        /// <summary>
        /// Digits 0 to 9 only, with no plus or minus. A drawing-mode caller looking for an operator
        /// card will not find one here.
        /// </summary>
        public static readonly string[] FileDrawingCategoryNumber = new[]
        {
            ApplicationPath + "/Images/Cards/All/number-4031-zero.png",
            ApplicationPath + "/Images/Cards/All/number-4033-one.png",
            ApplicationPath + "/Images/Cards/All/number-4035-two.png",
            ApplicationPath + "/Images/Cards/All/number-4037-three.png",
            ApplicationPath + "/Images/Cards/All/number-4039-four.png",
            ApplicationPath + "/Images/Cards/All/number-4041-five.png",
            ApplicationPath + "/Images/Cards/All/number-4043-six.png",
            ApplicationPath + "/Images/Cards/All/number-4045-seven.png",
            ApplicationPath + "/Images/Cards/All/number-4047-eight.png",
            ApplicationPath + "/Images/Cards/All/number-4049-nine.png"
        };

        /// <summary>
        /// Six card lists whose positions line up with CardCodingCategoryGroupImage and its Color
        /// twin. Index 0 is the default tab, 1 motion, 2 music (the sound tab image), 3 number, 4
        /// tool and 5 the full card list (the all tab image). This array stores references to the
        /// lists declared above, so it must stay below them or its slots would be null.
        /// </summary>
        public static readonly string[][] FileCardCodingCategoryGroup = new[]
        {
            FileCardCodingCategoryDefault,
            FileCardCodingCategoryMotion,
            FileCardCodingCategoryMusic,
            FileCardCodingCategoryNumber,
            FileCardCodingCategoryTool,
            FileCardCodingCardList
        };

        /// <summary>
        /// The add-card image is the same path for card coding, drawing, music coding and button
        /// coding. The start, stop and sound entries below are the very strings used in the
        /// category lists, so an equality test against a list entry matches.
        /// </summary>
        public static readonly string CardCodingAddCard = ApplicationPath + "/Images/img_card_addcard.png";
        public static readonly string CardCodingStartCard = ApplicationPath + "/Images/Cards/All/default-4001-start.png";
        public static readonly string CardCodingStopCard = ApplicationPath + "/Images/Cards/All/default-4002-stop.png";
        public static readonly string CardCodingMusicCard = ApplicationPath + "/Images/Cards/All/music-4060-sound.png";
        /// <summary>
        /// Function 1's image sits at index 0 and function 2's at index 1, matching the two
        /// function cards CARD_FUNCTION1 and CARD_FUNCTION2.
        /// </summary>
        public static readonly string[] CardCodingFunctionCard = new[]
        {
            ApplicationPath + "/Images/Cards/All/tool-4055-function1.png",
            ApplicationPath + "/Images/Cards/All/tool-4064-function2.png"
        };

        /// <summary>
        /// Drawing start and stop use the same image files as card coding start and stop.
        /// </summary>
        public static readonly string DrawingAddCard = ApplicationPath + "/Images/img_card_addcard.png";
        public static readonly string DrawingStartCard = ApplicationPath + "/Images/Cards/All/default-4001-start.png";
        public static readonly string DrawingStopCard = ApplicationPath + "/Images/Cards/All/default-4002-stop.png";

        /// <summary>
        /// Music coding and button coding share the add-card image with the other modes, so
        /// swapping that one file changes it everywhere.
        /// </summary>
        public static readonly string MusicCodingAddCard = ApplicationPath + "/Images/img_card_addcard.png";
        public static readonly string ButtonCodingAddCard = ApplicationPath + "/Images/img_card_addcard.png";

        /// <summary>
        /// These are the icons for the two Bluetooth states, the disabled icon and the connected
        /// icon.
        /// </summary>
        public static readonly string HomeBluetoothIcon = ApplicationPath + "/Images/ic_bluetooth_disabled_white.png";
        public static readonly string HomeBluetoothConnectedIcon = ApplicationPath + "/Images/ic_bluetooth_white.png";

        /// <summary>
        /// These are edit-card icon variants, one general and one each for violet, function 1,
        /// function 2, music coding and music-note views.
        /// </summary>
        public static readonly string CardCodingEditCardIcon = ApplicationPath + "/Images/ic_edit_card.png";
        public static readonly string CardCodingEditCardIconViolet = ApplicationPath + "/Images/ic_edit_card_violet.png";
        public static readonly string CardCodingEditCardIconF1 = ApplicationPath + "/Images/ic_edit_card_f1.png";
        public static readonly string CardCodingEditCardIconF2 = ApplicationPath + "/Images/ic_edit_card_f2.png";
        public static readonly string CardCodingEditCardIconMusicCoding = ApplicationPath + "/Images/ic_edit_card_music_coding.png";
        public static readonly string CardCodingEditCardIconMusicNoteViolet = ApplicationPath + "/Images/ic_edit_card_musicnote_violet.png";
        public static readonly string CardCodingEditCardIconMusicNote = ApplicationPath + "/Images/ic_edit_card_musicnote.png";
        /// <summary>
        /// The Python logo comes as a color and a plain pair. The same two files back the card
        /// coding, music coding, drawing and button coding fields below.
        /// </summary>
        public static readonly string CardCodingPythonColor = ApplicationPath + "/Images/ic_python_logo_color.png";
        public static readonly string CardCodingPython = ApplicationPath + "/Images/ic_python_logo.png";

        /// <summary>
        /// Each category image comes as a plain and a Color pair with matching names. The group
        /// arrays below keep the two sets in the same order, so a tab can switch between them by
        /// index.
        /// </summary>
        public static readonly string CardCodingCategoryDefault = ApplicationPath + "/Images/img_category_default.png";
        public static readonly string CardCodingCategoryDefaultColor = ApplicationPath + "/Images/img_category_default_color.png";
        public static readonly string CardCodingCategoryMotion = ApplicationPath + "/Images/img_category_motion.png";
        public static readonly string CardCodingCategoryMotionColor = ApplicationPath + "/Images/img_category_motion_color.png";
        public static readonly string CardCodingCategorySound = ApplicationPath + "/Images/img_category_sound.png";
        public static readonly string CardCodingCategorySoundColor = ApplicationPath + "/Images/img_category_sound_color.png";
        public static readonly string CardCodingCategoryNumber = ApplicationPath + "/Images/img_category_number.png";
        public static readonly string CardCodingCategoryNumberColor = ApplicationPath + "/Images/img_category_number_color.png";
        public static readonly string CardCodingCategoryTool = ApplicationPath + "/Images/img_category_tool.png";
        public static readonly string CardCodingCategoryToolColor = ApplicationPath + "/Images/img_category_tool_color.png";
        public static readonly string CardCodingCategoryAll = ApplicationPath + "/Images/img_category_all.png";
        public static readonly string CardCodingCategoryAllColor = ApplicationPath + "/Images/img_category_all_color.png";

        /// <summary>
        /// The note-length icons pair plain and color files for whole down to sixteenth. The
        /// MusicCoding fields further down point at the identical files.
        /// </summary>
        public static readonly string CardCodingMusicNoteWhole = ApplicationPath + "/Images/ic_music_whole_note.png";
        public static readonly string CardCodingMusicNoteWholeColor = ApplicationPath + "/Images/ic_music_whole_note_color.png";
        public static readonly string CardCodingMusicNoteHalf = ApplicationPath + "/Images/ic_music_half_note.png";
        public static readonly string CardCodingMusicNoteHalfColor = ApplicationPath + "/Images/ic_music_half_note_color.png";
        public static readonly string CardCodingMusicNoteQuarter = ApplicationPath + "/Images/ic_music_quarter_note.png";
        public static readonly string CardCodingMusicNoteQuarterColor = ApplicationPath + "/Images/ic_music_quarter_note_color.png";
        public static readonly string CardCodingMusicNoteEighth = ApplicationPath + "/Images/ic_music_eighth_note.png";
        public static readonly string CardCodingMusicNoteEighthColor = ApplicationPath + "/Images/ic_music_eighth_note_color.png";
        public static readonly string CardCodingMusicNoteSixteenth = ApplicationPath + "/Images/ic_music_sixteenth_note.png";
        public static readonly string CardCodingMusicNoteSixteenthColor = ApplicationPath + "/Images/ic_music_sixteenth_note_color.png";

        /// <summary>
        /// These are the same Python logo files as the card coding pair.
        /// </summary>
        public static readonly string MusicCodingPythonColor = ApplicationPath + "/Images/ic_python_logo_color.png";
        public static readonly string MusicCodingPython = ApplicationPath + "/Images/ic_python_logo.png";

        public static readonly string DrawingPythonColor = ApplicationPath + "/Images/ic_python_logo_color.png";
        public static readonly string DrawingPython = ApplicationPath + "/Images/ic_python_logo.png";

        public static readonly string ButtonCodingPythonColor = ApplicationPath + "/Images/ic_python_logo_color.png";
        public static readonly string ButtonCodingPython = ApplicationPath + "/Images/ic_python_logo.png"; 
        /// <summary>
        /// These point at the same files as the CardCodingMusicNote fields. Replacing one image
        /// file changes both screens.
        /// </summary>
        public static readonly string MusicCodingMusicNoteWhole = ApplicationPath + "/Images/ic_music_whole_note.png";
        public static readonly string MusicCodingMusicNoteWholeColor = ApplicationPath + "/Images/ic_music_whole_note_color.png";
        public static readonly string MusicCodingMusicNoteHalf = ApplicationPath + "/Images/ic_music_half_note.png";
        public static readonly string MusicCodingMusicNoteHalfColor = ApplicationPath + "/Images/ic_music_half_note_color.png";
        public static readonly string MusicCodingMusicNoteQuarter = ApplicationPath + "/Images/ic_music_quarter_note.png";
        public static readonly string MusicCodingMusicNoteQuarterColor = ApplicationPath + "/Images/ic_music_quarter_note_color.png";
        public static readonly string MusicCodingMusicNoteEighth = ApplicationPath + "/Images/ic_music_eighth_note.png";
        public static readonly string MusicCodingMusicNoteEighthColor = ApplicationPath + "/Images/ic_music_eighth_note_color.png";
        public static readonly string MusicCodingMusicNoteSixteenth = ApplicationPath + "/Images/ic_music_sixteenth_note.png";
        public static readonly string MusicCodingMusicNoteSixteenthColor = ApplicationPath + "/Images/ic_music_sixteenth_note_color.png";

        /// <summary>
        /// Music coding has two tabs, naturals and sharps/flats, each with plain and color images.
        /// </summary>
        public static readonly string MusicCodingCategoryDefault = ApplicationPath + "/Images/img_category_music.png";
        public static readonly string MusicCodingCategoryDefaultColor = ApplicationPath + "/Images/img_category_music_color.png";
        public static readonly string MusicCodingCategoryFlatSharp = ApplicationPath + "/Images/img_category_music_flatsharp.png";
        public static readonly string MusicCodingCategoryFlatSharpColor = ApplicationPath + "/Images/img_category_music_flatsharp_color.png";


        /// <summary>
        /// The drawing number tab reuses the card coding number category images.
        /// </summary>
        public static readonly string DrawingCategoryDefault = ApplicationPath + "/Images/img_category_drawing.png";
        public static readonly string DrawingCategoryDefaultColor = ApplicationPath + "/Images/img_category_drawing_color.png";
        public static readonly string DrawingCategoryNumber = ApplicationPath + "/Images/img_category_number.png";
        public static readonly string DrawingCategoryNumberColor = ApplicationPath + "/Images/img_category_number_color.png";

        /// <summary>
        /// Tab images for card coding in the same order as FileCardCodingCategoryGroup. Index 2 is
        /// the sound image for the music card list, and index 5 the all image for the full list.
        /// </summary>
        public static readonly string[] CardCodingCategoryGroupImage = new[]
        {
            CardCodingCategoryDefault,
            CardCodingCategoryMotion,
            CardCodingCategorySound,
            CardCodingCategoryNumber,
            CardCodingCategoryTool,
            CardCodingCategoryAll
        };

        /// <summary>
        /// Color variants in the same six positions as CardCodingCategoryGroupImage. Both arrays
        /// must keep that order so a tab index picks the matching pair.
        /// </summary>
        public static readonly string[] CardCodingCategoryGroupImageColor = new[]
        {
            CardCodingCategoryDefaultColor,
            CardCodingCategoryMotionColor,
            CardCodingCategorySoundColor,
            CardCodingCategoryNumberColor,
            CardCodingCategoryToolColor,
            CardCodingCategoryAllColor
        };

        /// <summary>
        /// Index 0 shows naturals and index 1 shows sharps/flats, matching
        /// FileMusicCodingCategoryDefault and FileMusicCodingCategoryFlatSharp by position.
        /// </summary>
        public static readonly string[] MusicCodingCategoryGroupImage = new[]
        {
            MusicCodingCategoryDefault,
            MusicCodingCategoryFlatSharp
        };

        public static readonly string[] MusicCodingCategoryGroupImageColor = new[]
        {
            MusicCodingCategoryDefaultColor,
            MusicCodingCategoryFlatSharpColor
        };

        /// <summary>
        /// The drawing tab images run in the same order as FileDrawingCategoryGroup: default first,
        /// then number.
        /// </summary>
        public static readonly string[] DrawingCategoryGroupImage = new[]
        {
            DrawingCategoryDefault,
            DrawingCategoryNumber
        };

        public static readonly string[] DrawingCategoryGroupImageColor = new[]
        {
            DrawingCategoryDefaultColor,
            DrawingCategoryNumberColor
        };
        
        /// <summary>
        /// Two drawing card lists, indexed like DrawingCategoryGroupImage. It must stay below both
        /// lists it references, because a group initialized earlier would hold null slots.
        /// </summary>
        public static readonly string[][] FileDrawingCategoryGroup = new[]
        {
            FileDrawingCategoryDefault,
            FileDrawingCategoryNumber
        };
    }
}
