/*
 * A CPST frame that nests other frames under a name, class and type string. Serialize leaves room
 * for its own 10-byte header and writes the three strings, a ushort child count and each child as
 * header plus body. It then seeks back to fill in that header with the total size. Unserialize
 * reads this inner header after the enclosing reader has already consumed the outer one, checks
 * it, reads the strings and rebuilds each child through FrameFactory.
 */
using System;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// Summary description for Composite.
	/// </summary>
	public sealed class Composite : FrameBase
	{
		private FrameSet _frames = new FrameSet();
		private string _name = string.Empty;
		private string _class = string.Empty;
		private string _type = string.Empty;
		
		public Composite() : base("CPST")
		{
		}
				
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value.Trim();
			}
		}
	
		public string Class
		{
			get
			{
				return _class;
			}
			set
			{
				_class = value.Trim();
			}
		}
		
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value.Trim();
			}
		}
		
		public FrameSet Frames
		{
			get
			{
				return _frames;
			}
			set
			{
				_frames = value;
			}
		}	
		
		public sealed override void Unserialize(System.IO.Stream stream)
		{			

			Header.Unserialize(stream);

			// Only version 0 is accepted, and a recorded size of zero or less is rejected.
			if( Header.Version != 0 ) 
			{
				throw new NotImplementedException("Tag version " + Header.Version.ToString() + " is not supported.");
			}
			
			if( Header.TagSize <= 0 ) 
			{
				throw new InvalidMessageException("No frames are present in the Composite Frame, there must be at least one present.");
			}
			
			System.IO.BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.GetEncoding(1252));
            		
			_name = reader.ReadString();

			_class = reader.ReadString();
			
			_type = reader.ReadString();
			
			int count = reader.ReadUInt16();			
			
			this.UnserializeInner(count, stream);			
		}

		private void UnserializeInner(int count, System.IO.Stream stream )
		{
			for( int i = 0; i < count; i++)
			{
				FrameHeader header = new FrameHeader();
				header.Unserialize(stream);
				FrameBase frame = FrameFactory.Build(header.TagName);
				frame.Header = header;
				frame.Unserialize(stream);
				this.Frames.Add(frame);
			}
		}
		
		public sealed override void Serialize(System.IO.Stream stream)
		{					
			if( this.Frames.Count <= 0 ) 
			{
				throw new InvalidMessageException("Can't serialize a tag with out any frames, there must be at least one present.");
			}

			// Seeking back later needs a seekable stream. The size recorded is end minus start, so
			// it includes the 10-byte header itself.
			long start = stream.Position;

			//skip over the header part, we may post process it after the fact.
			//This is not the best way to do this but its an effective trick.
			stream.Seek( Header.HeaderSize, System.IO.SeekOrigin.Current );

			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream, System.Text.Encoding.GetEncoding(1252));

			writer.Write( this.Name );
			writer.Write( this.Class );
			writer.Write( this.Type );
			writer.Write( (ushort)this.Frames.Count );
			
			this.SererializeInner(stream);
			
			long end = stream.Position;
			Header.TagSize = (int)(end - start);			

			stream.Position = start;
			Header.Serialize(stream);
			stream.Position = end;			
		}
		
		private void SererializeInner(System.IO.Stream stream)
		{			
			System.IO.MemoryStream memory = new System.IO.MemoryStream();

			foreach( FrameBase frame in _frames )
			{	
				//Serialize the string data into memory
				frame.Serialize(memory);				
				// One buffer is reused for all children, so TagSize is the bytes this child wrote.
				// SetLength then trims leftovers, because WriteTo copies up to Length: after a
				// 50-byte child, a 30-byte child would otherwise carry 20 stale bytes along.
				frame.Header.TagSize = (int)memory.Position;
				frame.Header.Serialize(stream);

				//Add the memory to current string stream.
				memory.SetLength(memory.Position);
				memory.WriteTo(stream);
				memory.Position = 0L;
			}
		}
	}
}
