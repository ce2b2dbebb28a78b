using System;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// All frame have header information, theres some information packed into
	/// certain bits which can be obtained by setting or getting a specific flag.
	/// </summary>
	public sealed class FrameHeader
	{
		private byte _version;			///< 1 byte in size.
		private byte _flags;			///< 1 bytes in size, holds information about the header.
		private int  _rawSize;			///< 4 bytes in size, size of the 'Frames' data in bytes.		
		private byte[] _tag;			///< 4 bytes in size, Contains the 'MessageType' frame identifier.

		/// <summary>
		/// Layout is tag, version, flags, then the size as a little-endian Int32, 10 bytes in all
		/// as HeaderSize states.
		/// </summary>
		internal void Serialize(System.IO.Stream stream)
		{				
			System.IO.BinaryWriter writer = new BinaryWriter(stream);

			if( _tag.Length != 4 )
			{
				throw new InvalidMessageException("Tag name must be 4 characters long");
			}
		
			writer.Write(_tag); 		 		
			writer.Write(_version);		
			writer.Write(_flags);		
			writer.Write(_rawSize);		
		}
		
		internal void Unserialize(System.IO.Stream stream)
		{					
			System.IO.BinaryReader reader = new BinaryReader(stream);

			_tag = new byte[4];

			reader.Read(_tag, 0, 4);
			_version = reader.ReadByte();

			// Version 0xFF is treated as invalid.
			if( _version == 0xFF )
			{
				throw new InvalidMessageException("Corrupt header, invalid version.");
			}
			
			// Only the upper four flag bits are kept; the low four are dropped on read.
			_flags = (byte)(0xF0 & reader.ReadByte());
		
			_rawSize = reader.ReadInt32();

			// Zero is rejected here. Negative sizes pass and are left to the frame that reads the
			// body.
			if( _rawSize == 0 )
			{
				throw new InvalidMessageException("Corrupt header, tag size can't be zero.");
			}
		}
		
		public int HeaderSize
		{
			get
			{
				return 10; //4 bytes for the tag, 1 for the version, 1 for the flags, 4 for the size.
			}
		}

		public byte Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		public byte Flags
		{
			get
			{
				return _flags;
			}
			set
			{
				_flags = value;
			}
		}

		public int TagSize
		{
			get
			{
				return _rawSize;
			}
			set
			{
				_rawSize = value;
			}
		}

		public byte[] Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		/// <summary>
		/// Requires Tag to hold at least 4 bytes.
		/// </summary>
		public string TagName
		{
			get
			{
				return Encoding.ASCII.GetString(_tag, 0, 4);
			}
		}
	}
}
