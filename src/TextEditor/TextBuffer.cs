using System;
using System.Text;

namespace TextEditor
{
	/// <summary>
	/// Maintains a string and corresponding raw bytes.
	/// While documents are being edited, only the string is updated, this improves performance and the loss of the raw data doesn't matter.
	/// When the raw data is needed (for example binary comparison), it is regenerated from the string on demand.
	/// </summary>
	public class TextBuffer : IDisposable
	{
		/// <summary>
		/// At least one of text and rawBytes is non-null at all times; each is rebuilt from the
		/// other on demand, and utf32Bytes is a cache rebuilt from whichever exists.
		/// </summary>
		private string text;			// string representation of text
		private byte[] rawBytes;		// raw data binaries
		private byte[] utf32Bytes;		// UTF-32 raw data binaries
		private Encoding encoding;		// Encoding to which text and rawBytes corresponds
		private bool disposed = false;	// IDisposable

		#region INIT

		/// <summary>
		/// When data is given it is copied, so later changes to the caller's array do not reach
		/// this buffer. With both arguments null the buffer starts as empty bytes, so the Ensure
		/// methods always have a source.
		/// </summary>
		public TextBuffer(ref string content, byte[] data, Encoding textEncoding)
		{
			text = null;
			rawBytes = null;

			if (content != null)
				text = content;

			if (data != null)
			{
				rawBytes = new byte[data.Length];
				Array.Copy(data, rawBytes, data.Length);
			}
			else if (content == null)
				rawBytes = new byte[0];

			encoding = textEncoding;
			utf32Bytes = null;
		}


				// Dispose
		protected virtual void Dispose(bool disposing) 
		{
			// Only references are dropped, so repeated calls and the finalizer path do the same
			// harmless work.
			if (!disposed)
			{
				text = null;
				rawBytes = null;
				utf32Bytes = null;
				encoding = null;

				disposed = true;
			}
		}

		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Destructor.</summary>
		~TextBuffer()
		{
			Dispose(false);
		}

		#endregion


		#region CONTENT MODIFICATION

		/// <summary>
		/// Removes the leading part of the text.
		/// </summary>
		/// <param name="byteCount">Number of leading bytes to remove.</param>
		/// <param name="codePointCount">Number of leading UTF-32 characters to remove; 
		/// a negative value discards the UTF-32 data.</param>
		public void DeleteLeading(int byteCount, int codePointCount)
		{
			if (byteCount <= 0)
				return;

			// The bytes must exist before cutting, because the string is discarded below and
			// becomes the copy that is out of date.
			EnsureBytes();		// maintain in sync before we truncate data

			// truncate bytes
			int length = rawBytes.Length;
            // Counts past the end are clamped, so the whole content is removed instead of
            // Array.Copy throwing.
            if (byteCount > length)
                byteCount = length;

			byte[] remaining = new byte[length - byteCount];
			Array.Copy(rawBytes, byteCount, remaining, 0, length - byteCount);
			rawBytes = remaining;


			// truncate UTF-32 bytes
			if (utf32Bytes != null && codePointCount >= 0)
			{
				int utf32Length = utf32Bytes.Length;
				// Each code point takes 4 bytes in UTF-32; for example 3 code points are 12 bytes.
				// A count larger than the cache makes the new array length negative and throws.
				int utf32Count = codePointCount << 2;
				remaining = new byte[utf32Length - utf32Count];

				Array.Copy(utf32Bytes, utf32Count, remaining, 0, utf32Length - utf32Count);
				utf32Bytes = remaining;
			}
			else
				utf32Bytes = null;

			// The string no longer matches the shortened bytes, so it is dropped and rebuilt from
			// rawBytes on the next read.
			text = null;
		}

		/// <summary>
		/// Creates the text string from the raw data when missing.
		/// </summary>
		private void EnsureString()
		{
			if (text == null)
				// copy byte array to string
				text = encoding.GetString(rawBytes);
		}

		/// <summary>
		/// Creates the raw byte array from the text string when missing.
		/// </summary>
		private void EnsureBytes()
		{
			// convert content when necessary
			if (rawBytes == null)
				// copy string content into array
				rawBytes = encoding.GetBytes(text);
		}

		/// <summary>
		/// Creates the UTF-32 raw data when missing.
		/// </summary>
		private void EnsureUtf32()
		{
			if (utf32Bytes == null)
			{
				// convert to UTF32

				// get from the actual representation state
				if (rawBytes != null)
				{
					// Converting from rawBytes is preferred because, when both exist, the bytes
					// are the newer form; after DeleteLeading the string has been cleared.
					utf32Bytes = Encoding.Convert(encoding, Encoding.UTF32, rawBytes);
				}
				else
					// string only
					utf32Bytes = Encoding.UTF32.GetBytes(text);
			}
		}

		#endregion


		#region PUBLIC HELPERS

		/// <summary>
		/// Gets text string.
		/// </summary>
		public void CopyTextTo(ref string content)
		{
			EnsureString();
			content = text;
		}

		/// <summary>
		/// Gets text string.
		/// </summary>
		public string Text 
		{
			get
			{
				EnsureString();
				return text;
			}
		}

		/// <summary>
		/// Gets the character before the specified UTF-32 index.
		/// </summary>
		public char GetCharAt(int index)
		{
			EnsureUtf32();

			// The index names the position after the wanted character, so index 5 reads code point
			// 4. Index 0 is clamped and reads the first character instead.
			index--;
			if (index < 0)
				index = 0;
            
			int count = 4;
			// One UTF-32 code point decodes to one or two chars; only the first is returned, so a
			// surrogate pair gives its high half.
			char[] chars = Encoding.UTF32.GetChars(utf32Bytes, index << 2, count);
			return chars[0];
		}

		/// <summary>
		/// Gets the raw bytes of a range given in UTF-32 characters.
		/// </summary>
		/// <param name="codePointIndex">UTF-32 start index.</param>
		/// <param name="codePointLength">Count in UTF-32 characters.</param>
		public byte[] SliceBytes(int codePointIndex, int codePointLength)
		{
			int length = CodePointCount;

			// Start and length are clamped to the text, so out-of-range requests return a shorter
			// or empty array instead of throwing.
			int index = Math.Min(codePointIndex, length);
			int i = CodePointToByteIndex(index);
			int available = Math.Min(codePointLength, length - index);
			int count = CodePointRangeToByteCount(index, available);

			EnsureBytes();						// ensure content accessable via array

			byte[] chars = new byte[count];
			Array.Copy(rawBytes, i, chars, 0, count);
			return chars;
		}

		/// <summary>
		/// Gets raw bytes at a specific byte position.
		/// </summary>
		/// <param name="byteIndex">Position in bytes.</param>
		/// <param name="byteCount">Count in bytes.</param>
		public byte[] ReadBytes(int byteIndex, int byteCount)
		{
			int index = byteIndex;
			int length = byteCount;

			EnsureBytes();						// ensure content accessable via array

			byte[] buffer = new byte[length];
			Array.Copy(rawBytes, index, buffer, 0, length);
			return buffer;
		}

		/// <summary>
		/// Gets total length in UTF-32 characters.
		/// </summary>
		public int CodePointCount
		{
			get
			{
				EnsureUtf32();
				return utf32Bytes.Length / 4;
			}
		}

		/// <summary>
		/// Gets total length.
		/// </summary>
		public int StringLength
		{
			get
			{
				EnsureString();
				return text.Length;
			}
		}

		/// <summary>
		/// Gets total length in bytes.
		/// </summary>
		public int ByteLength
		{
			get
			{
				EnsureBytes();
				return rawBytes.Length;
			}
		}

		/// <summary>
		/// Converts an UTF-32 index into raw byte index.
		/// </summary>
		/// <returns>Raw byte index, or -1 when the index is beyond the text.</returns>
		public int CodePointToByteIndex(int codePointIndex)
		{
			EnsureUtf32();
			// The check allows the index equal to the count, which maps to the total byte length
			// of the text.
			if (codePointIndex > CodePointCount) return -1;
			
			// Convert the converted portion of the string and get the count from the converted's length
			int count = Encoding.Convert(Encoding.UTF32, encoding, utf32Bytes, 0, codePointIndex << 2).Length;
			return count;
		}

		/// <summary>
		/// Converts a range of UTF-32 characters into a raw byte count.
		/// </summary>
		/// <param name="codePointIndex">UTF-32 index</param>
		/// <param name="codePointLength">Number of UTF-32 characters</param>
		/// <returns>Bytes count</returns>
		public int CodePointRangeToByteCount(int codePointIndex, int codePointLength)
		{
			EnsureUtf32();

			// Convert the converted portion of the string and get the count from the converted's length
			int byteCount = Encoding.Convert(Encoding.UTF32,
											encoding,
											utf32Bytes,
											codePointIndex << 2,		// start char = index * 4 bytes
											codePointLength << 2		// count = number of characters * 4 bytes
											).Length;
			return byteCount;
		}

		/// <summary>
		/// Converts a range of raw bytes into a count of UTF-32 characters.
		/// </summary>
		/// <param name="byteIndex">Raw index</param>
		/// <param name="byteCount">Number of raw bytes</param>
		/// <returns>UTF-32 character count</returns>
		public int ByteToCodePointCount(int byteIndex, int byteCount)
		{
			EnsureBytes();

			// Convert the converted portion of the string and get the count from the converted's length
			return Encoding.Convert(encoding,
									Encoding.UTF32,
									rawBytes,
									byteIndex,
									byteCount
									).Length >> 2;
		}

		/// <summary>
		/// Calculate string index from UTF-32 index.
		/// </summary>
		public int CodePointToCharIndex(int codePointIndex)
		{
			EnsureUtf32();
			if (codePointIndex > CodePointCount) return -1;

			// Code points above the BMP take two chars, so this index can be larger than
			// codePointIndex.
			int count = Encoding.UTF32.GetCharCount(utf32Bytes, 0, codePointIndex << 2);
			return count;
		}

		/// <summary>
		/// Converts a string index into raw byte index.
		/// </summary>
		public int CharToByteIndex(int charIndex)
		{
			EnsureString();
			int count = encoding.GetByteCount(text.Substring(0, charIndex));
			return count;
		}

		/// <summary>
		/// Converts a string index into UTF-32 index.
		/// </summary>
		public int CharToCodePointIndex(int charIndex)
		{
			EnsureString();
			// Out-of-range indexes are clamped to the end; a negative index is not handled and
			// makes Substring throw.
			if (charIndex > text.Length)
				charIndex = text.Length;

			int count = Encoding.UTF32.GetByteCount(text.Substring(0, charIndex));
			return count >> 2;
		}

		/// <summary>
		/// Converts a raw index into UTF-32 index.
		/// </summary>
		public int ByteOffsetToCodePoints(int byteIndex)
		{
            // Zero or negative offsets map to the start without any conversion.
            if (byteIndex <= 0)
                return 0;

			EnsureBytes();

			// Convert the converted portion of the string and get the count from the converted's length
			byte[] bytes = Encoding.Convert(encoding,
											Encoding.UTF32,
											rawBytes,
											0,
											byteIndex);
			int utf32Length = bytes.Length;

			// if error character in current character then need to re-encode to incorporate this char
			int length = ByteLength;
			// A cut in the middle of a multi-byte sequence decodes as '?'. The end is moved
			// forward up to 4 bytes until that placeholder goes, and the shorter result is kept.
			for (int i = 0; i < 4; i++)
			{
				const byte UNKNOWN_BYTE = (byte)'?';

				// Only the lowest byte of the last UTF-32 unit is tested, which works because
				// UTF-32 here is little-endian.
				if (bytes[bytes.Length - 4] != UNKNOWN_BYTE)
					break;

				if (byteIndex + 1 <= length)
				{
					byteIndex++;		// advance conversion by 1 raw character so new unknown encoding be considered

					bytes = Encoding.Convert(encoding,
											 Encoding.UTF32,
											 rawBytes,
											 0,
											 byteIndex);

					if (bytes.Length < utf32Length)
					{
						utf32Length = bytes.Length;
						break;
					}
				}
			}

			return utf32Length >> 2;
		}

		/// <summary>
		/// Calculate character count from raw index.
		/// </summary>
		public int BytesToCharCount(int byteIndex)
		{
			EnsureBytes();

			int count = encoding.GetCharCount(rawBytes, 0, byteIndex);
			return count;
		}

		/// <summary>
		/// Converts an index into the text with tabs replaced by spaces into an UTF-32 index.
		/// </summary>
		public int FindTabColumn(int column, int tabSize)
		{
			// The target is a byte offset into the UTF-32 data. Each tab seen lowers the target by
			// tabSize-1 columns, so with tabSize 4 a column of 6 after one tab lands on code point
			// 3.
			int index = column << 2;

			EnsureUtf32();
			int i;
			for (i = 0; i < utf32Bytes.Length; i += 4)
			{
				if (i >= index)
					break;

				if (utf32Bytes[i] == '\t' && utf32Bytes[i + 1] == '\0' && utf32Bytes[i + 2] == '\0' && utf32Bytes[i + 3] == '\0')
				{
					column = column - (tabSize - 1);
					index = column << 2;
				}
			}
			// If the column lies past the end, the result is the total code point count.
			return i >> 2;
		}

		/// <summary>
		/// Converts UTF-32 index into an index into a string with tabs as spaces.
		/// </summary>
		/// <param name="codePointIndex">UTF-32 index</param>
		/// <param name="tabSize">Tab size.</param>
		/// <returns>Index in string having tabs as spaces.</returns>
		public int TabExpandedIndex(int codePointIndex, int tabSize)
		{
			EnsureString();
			int charCount = CodePointToCharIndex(codePointIndex);					// total character count
			// The tab count uses only the text before the index; each tab adds tabSize-1 columns,
			// so 2 tabs with size 4 add 6.
			int count = text.Substring(0, charCount).Replace("\t", "").Length;	// count of characters that are not tabs
			int tabCount = charCount - count;									// number of tabs

			return codePointIndex + tabCount * (tabSize - 1);							// updated index
		}

		/// <summary>
		/// Converts an index into a string with tabs as spaces, counted from the end of the text, into an UTF-32 index.
		/// </summary>
		/// <param name="column">Index into a string having tabs as spaces, counted from the end</param>
		/// <param name="tabSize">Tab size.</param>
		/// <returns>UTF-32 index.</returns>
		public int ReverseTabIndex(int column, int tabSize)
		{
			int count = 0;

			EnsureUtf32();

			int index = CodePointCount;
			// The loop starts at the last code point's first byte and walks backwards 4 bytes at a
			// time.
			for (int i = utf32Bytes.Length - 1 - 3; i >= 0; i -= 4)
			{
				if (count == column)
					break;

				if (utf32Bytes[i] == '\t' && utf32Bytes[i + 1] == '\0' && utf32Bytes[i + 2] == '\0' && utf32Bytes[i + 3] == '\0')
					count += tabSize - 1;

				count++;
				// When a tab crosses the target column, the loop stops before the tab, so the
				// returned index lies before it.
				if (count > column)
					break;

				index--;
			}
			return index;
		}

		#endregion
	}
}
