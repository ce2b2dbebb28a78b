/*
 * Writes single typed values to a stream as the counterpart of BinaryDataReader. Write(object)
 * derives the DataType from the value's runtime type through Transform.Transmision, and
 * Write(object, DataType) unboxes the value and hands it to the matching BinaryWriter overload.
 * The boxed type must be exactly the one cast to, or an InvalidCastException follows.
 */
using System;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// This type of data writer doesn't know about the table layout it is implemented for performance purposes.
	/// </summary>
	public class BinaryDataWriter
	{
		private BinaryWriter _writer;

		public BinaryDataWriter( System.IO.Stream buffer )
		{
			_writer = new BinaryWriter(buffer, System.Text.Encoding.GetEncoding(1252));
		}

		public BinaryWriter BinaryWriter
		{
			get
			{
				return _writer;
			}
		}
		
		public void Write( object data )
		{
			// A null value fails here on GetType, so nulls have to be recorded some other way, as
			// DataLine does with its null list.
			Write( data, Transform.Transmision(data.GetType()) );
		}

		public void Write( object data, DataType type )
		{
			switch( type )
			{
				case DataType.Boolean:
					_writer.Write((bool)data);
					break;
					
				case DataType.Byte:
					_writer.Write((byte)data);
					break;

				case DataType.SByte:
					_writer.Write((sbyte)data);
					break;

				case DataType.Char:
					_writer.Write((char)data);
					break;

				case DataType.DateTime:
					_writer.Write(((System.DateTime)data).ToString("MM-dd-yyyy HH:mm:ss.ff", System.Globalization.CultureInfo.InvariantCulture));
					break;

				case DataType.Decimal:
					_writer.Write((decimal)data);
					break;

				case DataType.Single:
					_writer.Write((float)data);
					break;

				case DataType.Double:		
					_writer.Write((double)data);
					break;

				case DataType.Binary:
					// The length prefix goes first so the reader knows how many bytes to take.
					Write7BitEncodedInt(((byte[])data).Length);
					_writer.Write((byte[])data);
					break;

				case DataType.Int16:
					_writer.Write((short)data);
					break;

				case DataType.Int32:
					_writer.Write((int)data);
					break;

				case DataType.Int64:
					_writer.Write((long)data);
					break;

				case DataType.UInt16:
					_writer.Write((ushort)data);
					break;

				case DataType.UInt32:
					_writer.Write((uint)data);
					break;

				case DataType.UInt64:
					_writer.Write((ulong)data);
					break;

				case DataType.String:
					_writer.Write( (string)data );
					break;

				case DataType.Guid:
					_writer.Write(((System.Guid)data).ToByteArray());
					break;

				default:
					throw new System.ArgumentException( string.Format("The parameter data type of {0} is invalid.", System.Enum.GetName(typeof(DataType), type)));
			}
		}

		public void Write7BitEncodedInt(int value) 
		{
			do 
			{
				// The 25-bit mask drops sign bits after the shift, so a negative value ends after
				// five bytes. For example, 300 becomes 0xAC (low seven bits 0x2C plus the continue
				// bit) and then 0x02.
				int high = (value >> 7) & 0x1ffffff;
				byte b = (byte)(value & 0x7F);
				if (high != 0) 
				{
					b |= 0x80;
				}
				_writer.Write(b);
				value = high;
			} while (value != 0);
		}
	}
}
