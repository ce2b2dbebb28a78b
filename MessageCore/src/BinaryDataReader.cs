/*
 * Reads single typed values from a stream in the layout BinaryDataWriter produces, with no
 * knowledge of column layout. The caller names each value's DataType, and Read picks the matching
 * BinaryReader call. Strings and chars use the Windows-1252 code page, binary blobs carry a 7-bit
 * length prefix read by Read7BitEncodedInt, and DateTime values travel as strings.
 * DataLine.Deserialize drives it one column type at a time.
 */
using System;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// This type of data reader doesn't know about the table layout it is implemented for performance purposes.
	/// </summary>
	public class BinaryDataReader
	{
		private BinaryReader	_reader;

		public BinaryDataReader( System.IO.Stream buffer )
		{
			// The code page must match the one BinaryDataWriter uses, or string and char bytes
			// decode differently.
			_reader = new BinaryReader(buffer, System.Text.Encoding.GetEncoding(1252));
		}

		public BinaryReader BinaryReader
		{
			get
			{
				return _reader;
			}
		}

		public object Read( DataType type )
		{
			object ret = null;

			switch( type )
			{
				case DataType.Boolean:
					ret = _reader.ReadBoolean();
					break;
					
				case DataType.Byte:
					ret = _reader.ReadByte();
					break;

				case DataType.SByte:
					ret = _reader.ReadSByte();
					break;

				case DataType.Char:
					ret = _reader.ReadChar();
					break;

				case DataType.DateTime:						
					System.Globalization.DateTimeFormatInfo format = new System.Globalization.DateTimeFormatInfo();
					format.FullDateTimePattern = "MM-dd-yyyy HH:mm:ss.ff";
					// The writer stores the date as text with hundredths of a second, so finer
					// precision is not carried.
					ret = DateTime.Parse(_reader.ReadString(), format);
					break;

				case DataType.Decimal:
					ret = _reader.ReadDecimal();
					break;

				case DataType.Single:
					ret = _reader.ReadSingle();
					break;

				case DataType.Double:		
					ret = _reader.ReadDouble();
					break;

				case DataType.Binary:
					// A blob is a 7-bit encoded length followed by that many raw bytes.
					int size = this.Read7BitEncodedInt();
					ret =	this.ReadBinary(size);
					break;

				case DataType.Int16:
					ret = _reader.ReadInt16();
					break;

				case DataType.Int32:
					ret = _reader.ReadInt32();
					break;

				case DataType.Int64:
					ret = _reader.ReadInt64();
					break;

				case DataType.UInt16:
					ret = _reader.ReadUInt16();
					break;

				case DataType.UInt32:
					ret = _reader.ReadUInt32();
					break;

				case DataType.UInt64:
					ret = _reader.ReadUInt64();
					break;

				case DataType.String:
					ret = _reader.ReadString();
					break;

				case DataType.Guid:
					ret = new Guid(_reader.ReadBytes(16));
					break;

				default:
					throw new System.ArgumentException( string.Format("The parameter data type of {0} is invalid.", System.Enum.GetName(typeof(DataType), type)));
			}

			return ret;
		}

		private byte[] ReadBinary(int count)
		{
			if( count < 0 )
			{
				throw new InvalidMessageException("Corrupt data, invalid binary length.");
			}

			MemoryStream memory = new MemoryStream();
			// The buffer is capped at 81920 bytes, so a large length prefix does not allocate its
			// full size up front; memory grows only as bytes arrive. If the stream ends first, the
			// loop stops and the returned array is shorter than count.
			byte[] buffer = new byte[Math.Min(count, 81920)];
			int remaining = count;

			while( remaining > 0 )
			{
				int read = _reader.Read(buffer, 0, Math.Min(remaining, buffer.Length));

				if( read <= 0 )
				{
					break;
				}

				memory.Write(buffer, 0, read);
				remaining -= read;
			}

			return memory.ToArray();
		}

		public int Read7BitEncodedInt() 
		{
			int count = 0;
			int shift = 0;
			byte b;
			do 
			{
				b = _reader.ReadByte();
				// Low-order groups come first: bytes 0xAC 0x02 give 0x2C, then 2 shifted left by 7
				// (256), so 300. The loop continues while the top bit is set.
				count |= (b & 0x7F) << shift;
				shift += 7;
			} while ((b & 0x80) == 0x80);
			return count;
		}
	}
}
