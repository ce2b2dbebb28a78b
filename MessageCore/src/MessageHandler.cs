/*
 * Reads and writes a whole message. A message is a MessageHeader with the tag TAGS, a version and,
 * for version 1, a flags byte, followed by an uncompressed ushort frame count and then each frame
 * as header plus body. When the header's compression flag is set, the frame section is deflated on
 * write and inflated on read using SharpZipLib. Compression is on unless the properties dictionary
 * holds a Compression entry that converts to false.
 */
using System;
using System.Collections;
using System.IO;

namespace MessageCore
{	
	/// <summary>
	/// This class serializes and unserializes a collection of FrameBase frames that are maintained by the FrameSet Object.
	/// </summary>
	public sealed class MessageHandler
	{
		public static FrameSet Unserialize(byte[] message)
		{
			return Unserialize( new MemoryStream( message ) );
		}

		public static FrameSet Unserialize(System.IO.Stream stream)
		{
			MessageHeader messageHeader = new MessageHeader();
			messageHeader.Unserialize(stream);

			// The frame count sits outside the compressed section, so it is read before any
			// inflater wraps the stream.
			ushort frameCount = new BinaryReader(stream).ReadUInt16();
			
			if( frameCount == 0 )
			{
				throw new InvalidMessageException("No frames are present, there must be at least one present.");
			}
			
			if( messageHeader.Compression )
			{
				ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream memory = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(stream);
				
				return UnserializeFrames(frameCount, memory);
			}
			else
			{
				return UnserializeFrames(frameCount, stream);
			}
		}

		private static FrameSet UnserializeFrames( int count, System.IO.Stream stream )
		{
			FrameSet frameSet = new FrameSet();

			for(int index = 0; index < count; index++)
			{
				FrameHeader header			= new FrameHeader();
				header.Unserialize(stream);
				FrameBase frame				= FrameFactory.Build(header.TagName);
				frame.Header				= header;
				frame.Unserialize(stream);
				frameSet.Add(frame);
			}

			return frameSet;
		}
	
		public static byte[] Serialize(FrameSet frames)
		{
			MemoryStream stream = new MemoryStream();
			Serialize(frames, stream);	
			byte[] binary = stream.ToArray();
			stream.Close();
			return binary;
		}

		public static byte[] Serialize(IDictionary properties, FrameSet frames)
		{
			MemoryStream stream = new MemoryStream();
			Serialize(properties ,frames, stream);	
			byte[] binary = stream.ToArray();
			stream.Close();
			return binary;
		}
		
		public static void Serialize(FrameSet frames, System.IO.Stream stream)
		{
			// Passing no properties gives the default header, which compresses.
			Serialize((IDictionary)null, frames, stream);
		}

		public static void Serialize(IDictionary properties, FrameSet frames, System.IO.Stream stream)
		{
			MessageHeader messageHeader = SetProperties(properties);

			if( frames.Count <= 0 ) 
			{
				throw new InvalidMessageException("Can't serialize a tag with out any frames, there must be at least one present.");
			}

			messageHeader.Serialize(stream);
			
			if( frames.Count > ushort.MaxValue ) 
			{
				throw new InvalidMessageException("The message has to many frames, the maximum is " + ushort.MaxValue + ".");
			}
			
			new BinaryWriter(stream).Write((ushort)frames.Count);
			
			if( messageHeader.Compression )
			{
				// Level 9 is the Deflater's strongest setting. The Finish call below must run to
				// write out the remaining compressed data, and it does not close the base stream.
				ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream memory = 
					new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(stream, new ICSharpCode.SharpZipLib.Zip.Compression.Deflater(9));

				SererializeFrames(frames, memory);	
				memory.Finish();
			}
			else
			{
				SererializeFrames(frames, stream);
			}
		}

		private static MessageHeader SetProperties(IDictionary properties)
		{
			MessageHeader header = new MessageHeader();
			
			if( properties != null )
			{							
				// A missing or null Compression entry keeps the default of compressing; otherwise
				// Convert.ToBoolean decides, and a string other than true or false throws
				// FormatException.
				if( properties["Compression"] != null )
				{
					header.Compression = Convert.ToBoolean(properties["Compression"]);					
				}
				else
				{
					header.Compression = true;    //always compress the message by default.
				}
			}
			else
			{
				header.Compression = true;    //always compress the message by default.						
			}

			return header;
		}

		private static void SererializeFrames(FrameSet frames, System.IO.Stream stream)
		{			
			MemoryStream memory = new MemoryStream();

			foreach( FrameBase frame in frames )
			{	
				//Serialize the string data into memory
				frame.Serialize(memory);				
				// This reuses one buffer the same way Composite does: TagSize is what this frame
				// wrote, and SetLength trims bytes left by a longer earlier frame before WriteTo
				// copies up to Length.
				frame.Header.TagSize = (int)memory.Position;
				frame.Header.Serialize(stream);

				//Add the memory to current string stream.
				memory.SetLength(memory.Position);
				memory.WriteTo(stream);
				memory.Seek(0, System.IO.SeekOrigin.Begin);
			}
		}
	}
	
	///This is the first part of every message containing the message type, and version info.
	internal class MessageHeader
	{
		private readonly byte[]			_tag = {(byte)'T', (byte)'A', (byte)'G', (byte)'S'};
		private byte					_version = 0x01;
		/// <summary>
		/// Flags start at 0x40, the compression bit, so a new header compresses.
		/// </summary>
		private byte					_flags = 0x40;	

		internal void Serialize(System.IO.Stream stream)
		{				
			System.IO.BinaryWriter writer = new BinaryWriter(stream);

			if( _tag.Length != 4 )
			{
				throw new InvalidMessageException("Tag name must be 4 characters long");
			}
		
			writer.Write(_tag); 		 		
			writer.Write(_version);
			
			// Only version 1 carries a flags byte, and HeaderSize of 6 counts the four tag bytes,
			// the version and the flags.
			if( _version == 0x01 )
			{			
				writer.Write(_flags);		
			}
		}
		
		internal void Unserialize(System.IO.Stream stream)
		{					
			System.IO.BinaryReader reader = new BinaryReader(stream);
		
			byte[] tag = new byte[4];
			reader.Read(tag, 0, 4);

			//Compare.
			if( !Utility.Memory.Compare(tag, _tag, 4) )
			{
				throw new InvalidMessageException("Invalid message, The 'TAGS' id is missing");
			}

			_version = reader.ReadByte();

			if( _version == 0xFF )
			{
				throw new InvalidMessageException("Corrupt header, invalid version.");
			}

			// Any other version reads no flags byte and keeps the default 0x40, so its frames are
			// treated as compressed.
			if( _version == 0x01 )
			{			
				_flags = reader.ReadByte();
			}
		}
		
		public int HeaderSize
		{
			get
			{
				return 6; 
			}
		}

		public byte Version
		{
			get
			{
				return _version;
			}
		}

		public bool Compression
		{
			set
			{
				if(value)
				{
					_flags |= 0x40;
				}
				else
				{
					// 0xBF clears only bit 0x40 and leaves the other flag bits unchanged.
					_flags &= 0xBF;
				}
			}
			get
			{				
				return ( (_flags & 0x40) > 0 );
			}			
		}
	}
}
