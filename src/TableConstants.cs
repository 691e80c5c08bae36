/*
 * Holds the editor's shared literals: tag and element names, private-use marker strings,
 * control-character separators, sample documents, small numbers and single-bit flags, and texts
 * built at run time. The const members are copied into each caller at compile time. The static
 * readonly fields are set once, in declaration order, when the class is first initialized.
 */
namespace XmlEditor
{
	using System;


	internal static class TableConstants
	{
		public const string GreaterThanSymbol = ">";

		/// <summary>
		/// These three hold the full tag text with angle brackets, not a bare element name.
		/// </summary>
		public const string TextTagName = "<Text>";

		public const string ValueTagName = "<Value>";

		public const string ColumnHeadTagName = "<ColHead>";

		public const string ElementName = "Element";

		public const string AttributeName = "Attribute";

		public const string TableName = "Table";

		public const string RootName = "root";

		/// <summary>
		/// An at sign followed by one space.
		/// </summary>
		public const string AtPrefix = "@ ";

		public const string SegmentMarker0A = "\uF0000";

		/// <summary>
		/// Equal to SegmentMarker0A. Within each numbered group the A, B and C variants all compare
		/// equal.
		/// </summary>
		public const string SegmentMarker0B = "\uF0000";

		/// <summary>
		/// 983040 is 0xF0000 in hexadecimal, and Marker1Code, 983041, is 0xF0001.
		/// </summary>
		public const long Marker0Code = 983040L;

		public const string SegmentMarker1A = "\uF0001";

		public const string SegmentMarker1B = "\uF0001";

		public const string SegmentMarker1C = "\uF0001";

		public const long Marker1Code = 983041L;

		public const string SegmentMarker2A = "\uF0002";

		public const string SegmentMarker2B = "\uF0002";

		/// <summary>
		/// The two lookup tokens differ only in their last letter.
		/// </summary>
		public const string LookupTokenA = "0j00--u";

		public const string LookupTokenB = "0j00--v";

		public const string SegmentMarker3 = "\uF0003";

		public const string SegmentMarker4 = "\uF0004";

		public const string SegmentMarker5 = "\uF0005";

		public const string SegmentMarker6 = "\uF0006";

		public const string SegmentMarker7 = "\uF0007";

		public const string SegmentMarker8 = "\uF0008";

		public const string SegmentMarker9 = "\uF0009";

		public const string SegmentMarkerA = "\uF000A";

		public const string SegmentMarkerB = "\uF000B";

		/// <summary>
		/// Two BoxMarkerChar characters in a row.
		/// </summary>
		public const string DoubleBoxMarker = "⌐⌐";

		public const char BoxMarkerChar = '⌐';

		public const char OverlineChar = '‾';

		public const string NamespaceTagWrapper = ">XiMpLe<>";

		public const string ColumnMarker = ">Column<";

		public const string DummyColumnName = "DummyColumn";

		public const string DummyRowName = "DummyRow";

		/// <summary>
		/// A bare file name with no directory.
		/// </summary>
		public const string SettingsFileName = "Settings.xml";

		public const string DefaultName = "NoName";

		/// <summary>
		/// Ends with a space, so a name can follow directly.
		/// </summary>
		public const string CopyPrefix = "Copy of ";

		public const string GeneralCategory = "General";

		/// <summary>
		/// TextTypeName and TextKindName are both "Text", and TableName, TableTypeName and
		/// TableKindName are all "Table", so a comparison by value cannot tell them apart.
		/// </summary>
		public const string TextTypeName = "Text";

		public const string TableTypeName = "Table";

		public const string TextKindName = "Text";

		public const string TableKindName = "Table";

		public const string TableJsonName = "Table:Json";

		/// <summary>
		/// The key name that goes with DefaultSplitDepth, whose value is 7.
		/// </summary>
		public const string SplitDepthKey = "SplitDepth";

		public const int DefaultSplitDepth = 7;

		public const string JoiningNote = "(used for joining)";

		public const string XmlErrorMessage = "(xml error,fix error in this xml,join parts and split again)";

		/// <summary>
		/// NoneIndex and FallbackInvalidIndex are both -1, while SecondaryInvalidIndex is -2.
		/// </summary>
		public const int NoneIndex = -1;

		public const int SecondaryInvalidIndex = -2;

		public const int FallbackInvalidIndex = -1;

		public const int QuadCount = 4;

		public const string MultiplySign = "×";

		public const string XmlnsPrefix = "xmlns:";

		public const string XmlSpaceAttribute = "xml:space";

		public const int SixCount = 6;

		public const string DashSymbol = "-";

		public const string XmlnsName = "xmlns";

		/// <summary>
		/// The namespace that the XML Namespaces standard binds to the xmlns prefix. The next
		/// constant is the W3C XML Schema namespace.
		/// </summary>
		public const string XmlnsNamespaceUri = "http://www.w3.org/2000/xmlns/";

		public const string XmlSchemaNamespaceUri = "http://www.w3.org/2001/XMLSchema";

		/// <summary>
		/// The base DPI at 100 percent scaling. Dividing a device DPI by it gives the scale factor,
		/// so 144 / 96 = 1.5.
		/// </summary>
		public const float DpiBase = 96f;

		public const string SchemaWord = "schema";

		/// <summary>
		/// Lacks the leading letter, so a case-sensitive suffix test with it matches both
		/// schemaLocation and noNamespaceSchemaLocation, whose S is upper case.
		/// </summary>
		public const string SchemaLocationSuffix = "chemaLocation";

		public const string SchemaLocationAttribute = "schemaLocation";

		public const string NoNamespaceSchemaLocationAttribute = "noNamespaceSchemaLocation";

		public const int FifteenLimit = 15;

		public const int ChunkSizeLimit = 85000;

		/// <summary>
		/// ZeroFlag is no bit, and OneFlag through SixteenFlag are one bit each, so they combine
		/// with |. TwoFlag | EightFlag is 10.
		/// </summary>
		public const int ZeroFlag = 0;

		public const int OneFlag = 1;

		public const int TwoFlag = 2;

		public const int FourFlag = 4;

		public const int EightFlag = 8;

		public const int SixteenFlag = 16;

		public const int ZeroMode = 0;

		public const int OneMode = 1;

		public const int TwoMode = 2;

		/// <summary>
		/// Four less than int.MaxValue, which is 2147483647.
		/// </summary>
		public const int MaxSafeInt = 2147483643;

		public const int TenMillion = 10000000;

		public const int TwentyValue = 20;

		/// <summary>
		/// Begins with a CRLF and uses CRLF line breaks and tab indentation.
		/// </summary>
		public const string SampleXmlDocument = "\r\n<Root>\r\n\t<Element>value</Element>\r\n</Root>";

		/// <summary>
		/// A JSON object with a single property whose value is an empty string.
		/// </summary>
		public const string SampleJsonDocument = "{\r\n\t\"Element\":\"\"\r\n}";

		/// <summary>
		/// Both state tags include their angle brackets.
		/// </summary>
		public const string EnabledTag = "<enabled>";

		public const string DisabledTag = "<disabled>";

		public const int FortyValue = 40;

		public const int HundredValue = 100;

		public const int NinetyNineThousand = 99999;

		public const int Value784 = 784;

		public const int Value366 = 366;

		public const int Value330 = 330;

		public const int Value200 = 200;

		public const int FiveValue = 5;

		public const int ZeroState = 0;

		public const int OneState = 1;

		public const int TwoState = 2;

		public const int ThreeState = 3;

		public const int OneIndex = 1;

		public const int MinusOneIndex = -1;

		public const int TwoIndex = 2;

		public const int MinusTwoIndex = -2;

		public const int OneLevel = 1;

		public const int TwoLevel = 2;

		public const int ThreeLevel = 3;

		public const int FourLevel = 4;

		public const int FiveLevel = 5;

		public const int ZeroPhase = 0;

		public const int OnePhase = 1;

		public const int TwoPhase = 2;

		/// <summary>
		/// ByteOne through ByteOneTwentyEight each set one bit and together cover all eight bits of
		/// a byte.
		/// </summary>
		public const byte NoneByte = 0;

		public const byte ByteOne = 1;

		public const byte ByteTwo = 2;

		public const byte ByteFour = 4;

		public const byte ByteEight = 8;

		public const byte ByteSixteen = 16;

		public const byte ByteThirtyTwo = 32;

		public const byte ByteSixtyFour = 64;

		public const byte ByteOneTwentyEight = 128;

		/// <summary>
		/// This set repeats those bit values but has no member for 8 or 128.
		/// </summary>
		public const byte ZeroByteFlag = 0;

		public const byte OneByteFlag = 1;

		public const byte TwoByteFlag = 2;

		public const byte FourByteFlag = 4;

		public const byte SixteenByteFlag = 16;

		public const byte ThirtyTwoByteFlag = 32;

		public const byte SixtyFourByteFlag = 64;

		/// <summary>
		/// FirstStep and SecondStep equal OneStep and TwoStep.
		/// </summary>
		public const int FirstStep = 1;

		public const int SecondStep = 2;

		public const int ZeroStep = 0;

		public const int OneStep = 1;

		public const int TwoStep = 2;

		public const int ThreeStep = 3;

		public const int FourStep = 4;

		public const int FiveStep = 5;

		public const int SixStep = 6;

		public const int SevenStep = 7;

		public const int EightStep = 8;

		public const int NineStep = 9;

		public const int TenStep = 10;

		public const int FirstMode = 1;

		public const int SecondMode = 2;

		public const int ThirdMode = 3;

		public const int FourthMode = 4;

		public const int FifthMode = 5;

		public const int SixthMode = 6;

		public const int SeventhMode = 7;

		public const int EighthMode = 8;

		public const int TenThousand = 10000;

		public const int OneThousand = 1000;

		/// <summary>
		/// FiveMillion equals FiveMillionCap, and HundredMillion equals HundredMillionLimit.
		/// </summary>
		public const int FiveMillion = 5000000;

		public const int FiftyThousand = 50000;

		public const int HundredMillion = 100000000;

		public const int HundredMillionLimit = 100000000;

		public const int ThirtyMillion = 30000000;

		/// <summary>
		/// Negating either minimum overflows. An unchecked context returns the same value, while a
		/// checked context or Math.Abs throws OverflowException.
		/// </summary>
		public const long LongMinimum = long.MinValue;

		public const int IntMinimum = int.MinValue;

		public const int ThirtyThousand = 30000;

		public const char LetterW = 'W';

		public const char DotChar = '.';

		public const char QuestionChar = '?';

		public const char HashChar = '#';

		public const int FiveMillionCap = 5000000;

		public const int ThousandStep = 1000;

		public const int TenValue = 10;

		public const int MinusOneValue = -1;

		public const int ZeroValue = 0;

		public const int OneValue = 1;

		public const int FiveRows = 5;

		public const int ZeroOffset = 0;

		public const int OneOffset = 1;

		public const int TwoOffset = 2;

		public const int FourOffset = 4;

		/// <summary>
		/// Each sample mixes spaces or tabs with CR and LF in varied order, including doubled CRs
		/// and doubled LFs.
		/// </summary>
		public const string WhitespaceSampleA = " \n\r\r \n\n\r ";

		public const string WhitespaceSampleB = "\t\n\r\r\t\n\n\r\t";

		public const int ZeroSpan = 0;

		public const int OneSpan = 1;

		public const int TwoSpan = 2;

		public const int ZeroColumnIndex = 0;

		public const int OneColumnIndex = 1;

		public const int TwoColumnIndex = 2;

		public const int FourColumnIndex = 4;

		public const int OneRowIndex = 1;

		public const int TwoRowIndex = 2;

		public const int FourRowIndex = 4;

		public const int EightRowIndex = 8;

		/// <summary>
		/// Each separator is two control characters: a distinct first one from U+0001 to U+0004,
		/// followed by U+0003.
		/// </summary>
		public const string SeparatorA = "\u0001\u0003";

		public const string SeparatorB = "\u0002\u0003";

		public const string SeparatorC = "\u0003\u0003";

		public const string SeparatorD = "\u0004\u0003";

		public const byte ZeroTag = 0;

		public const byte OneTag = 1;

		public const byte TwoTag = 2;

		public const byte ThreeTag = 3;

		public const byte FourTag = 4;

		public const byte EightTag = 8;

		public const byte SixteenTag = 16;

		public const byte ThirtyTwoTag = 32;

		public const byte SixtyFourTag = 64;

		public const byte OneTwentyEightTag = 128;

		/// <summary>
		/// 127 sets the seven low bits and OneTwentyEightTag is the eighth bit alone, so the two
		/// never overlap.
		/// </summary>
		public const byte MaxSevenBitTag = 127;

		/// <summary>
		/// 12 is 8 | 4, which makes it the one two-bit value among the tags.
		/// </summary>
		public const byte TwelveTag = 12;

		/// <summary>
		/// Each DecodedText field is computed once during type initialization by passing its byte
		/// array and number to UiHelper.Decode.
		/// </summary>
		public static readonly string FirstDecodedText = UiHelper.Decode(new byte[] { 244, 180, 184, 186, 186, 178, 185, 163 }, 215);

		public static readonly string SecondDecodedText = UiHelper.Decode(new byte[] { 32, 17, 53, 8, 52, 29 }, 120);

		public static readonly string ThirdDecodedText = UiHelper.Decode(new byte[] { 110, 114, 114, 118, 60, 41, 41, 113, 113, 113, 40, 126, 111, 107, 118, 106, 99, 40, 101, 124 }, 6);

		public static readonly string FourthDecodedText = UiHelper.Decode(new byte[] { 145, 173, 164, 182, 181, 163, 176, 167, 158, 154, 171, 143, 178, 142, 167 }, 194);

		public static readonly string FifthDecodedText = UiHelper.Decode(new byte[] { 63, 15, 30, 5, 28, 24, 76, 4, 13, 31, 76, 14, 9, 9, 2, 76, 5, 2, 24, 9, 30, 30, 25, 28, 24, 9, 8, 76, 14, 21, 76, 24, 4, 9, 76, 9, 30, 30, 3, 30 }, 108);

		/// <summary>
		/// KeyValidator compares the high nibble of its packed byte with this value, so at 1 only a
		/// zero nibble falls below it. Being static readonly, it is read at run time rather than
		/// copied into callers.
		/// </summary>
		public static readonly byte ThresholdByte = 1;

		/// <summary>
		/// KeyValidator puts this CRLF before the name it hashes, so changing it changes every name
		/// hash and makes existing keys fail.
		/// </summary>
		public static readonly string NewLineText = "\r\n";

		/// <summary>
		/// Three of these characters, '#', '@' and '%', are also among those KeyValidator replaces
		/// in a key before decoding.
		/// </summary>
		public static readonly char[] DelimiterChars = new char[]
		{
		'*',
		'?',
		'#',
		'@',
		'%'
		};

		public static readonly string SixthDecodedText = UiHelper.Decode(new byte[] { 99, 100, 127, 127, 120, 127, 118, 49, 98, 114, 99, 120, 97, 101 }, 17);

		public static readonly string SeventhDecodedText = UiHelper.Decode(new byte[] { 178, 142, 143, 149, 198, 135, 133, 146, 143, 137, 136, 198, 143, 149, 198, 136, 137, 146, 198, 135, 138, 138, 137, 145, 131, 130 }, 230);

		public static readonly string EighthDecodedText = UiHelper.Decode(new byte[] { 17, 45, 32, 101, 43, 36, 40, 32, 101, 33, 42, 32, 54, 43, 98, 49, 101, 40, 36, 49, 38, 45, 101, 49, 45, 32, 101, 41, 44, 38, 32, 43, 54, 32, 101, 43, 48, 40, 39, 32, 55, 107, 72, 79, 21, 41, 32, 36, 54, 32, 101, 51, 32, 55, 44, 35, 60, 101, 49, 45, 36, 49, 101, 49, 45, 32, 101, 43, 36, 40, 32, 101, 36, 43, 33, 101, 49, 45, 32, 101, 41, 44, 38, 32, 43, 54, 32, 101, 43, 48, 40, 39, 32, 55, 101, 36, 55, 32, 101, 38, 42, 55, 55, 32, 38, 49, 107 }, 69);

		public static readonly string NinthDecodedText = UiHelper.Decode(new byte[] { 155, 167, 170, 239, 163, 166, 172, 170, 161, 188, 170, 239, 161, 186, 162, 173, 170, 189, 239, 166, 188, 239, 161, 160, 187, 239, 185, 174, 163, 166, 171, 239, 169, 160, 189, 239, 187, 167, 166, 188, 239, 191, 189, 160, 168, 189, 174, 162, 239, 185, 170, 189, 188, 166, 160, 161, 225 }, 207);

		/// <summary>
		/// Appends SecondDecodedText, which is declared earlier and so already set. Static
		/// initializers run in textual order, and concatenating a null gives just the decoded
		/// prefix.
		/// </summary>
		public static readonly string TenthDecodedText = UiHelper.Decode(new byte[] { 184, 132, 141, 130, 135, 204, 149, 131, 153, 204, 138, 131, 158, 204, 158, 137, 139, 133, 159, 152, 137, 158, 133, 130, 139, 204 }, 236) + TableConstants.SecondDecodedText;

		public static readonly string EleventhDecodedText = UiHelper.Decode(new byte[] { 2, 35, 33, 36, 35, 40, 109, 63, 40, 42, 36, 62, 57, 63, 44, 57, 36, 34, 35, 109, 43, 44, 36, 33, 40, 41 }, 77);

		public static readonly string TwelfthDecodedText = UiHelper.Decode(new byte[] { 180, 131, 129, 143, 149, 146, 131, 148, 131, 130 }, 230);

		public static readonly string ThirteenthDecodedText = UiHelper.Decode(new byte[] { 106, 86, 87, 77, 30, 76, 91, 89, 87, 77, 74, 76, 95, 74, 87, 81, 80, 30, 87, 77, 30, 72, 95, 82, 87, 90, 30, 75, 80, 74, 87, 82 }, 62);

		public static readonly string FourteenthDecodedText = UiHelper.Decode(new byte[] { 245, 201, 200, 210, 129, 211, 196, 198, 200, 210, 213, 211, 192, 213, 200, 206, 207, 129, 196, 217, 209, 200, 211, 196, 197 }, 161);

		public static readonly string FifteenthDecodedText = UiHelper.Decode(new byte[] { 13, 44, 55, 99, 49, 38, 36, 42, 48, 55, 38, 49, 38, 39 }, 67);

		public static readonly string SixteenthDecodedText = UiHelper.Decode(new byte[] { 120, 89, 88, 27, 85, 89, 91, 91, 83, 68, 85, 95, 87, 90, 22, 67, 69, 83, 22, 89, 88, 90, 79 }, 54);

		public static readonly string SeventeenthDecodedText = UiHelper.Decode(new byte[] { 198, 239, 242, 160, 227, 239, 237, 237, 229, 242, 227, 233, 225, 236, 160, 245, 243, 229, 160, 239, 238, 236, 249 }, 128);

		public static readonly string EighteenthDecodedText = UiHelper.Decode(new byte[] { 220, 249, 236, 249, 184, 249, 234, 253, 184, 246, 247, 236, 184, 238, 249, 244, 241, 252 }, 152);
	}
}
