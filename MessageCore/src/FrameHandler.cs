/*
 * Serializes or reads a single frame with no message header. On write, the body goes to memory
 * first so its length can be stored as TagSize in the header written ahead of it. On read, the
 * header is taken first, FrameFactory picks the frame class by tag, and the frame reads its own
 * body.
 */
using System.IO;

namespace MessageCore
{
	public sealed class FrameHandler
	{
		public static byte[] Serialize(FrameBase frame)
		{
			MemoryStream stream = new MemoryStream();
			Serialize(frame, stream);	
			byte[] binary = stream.ToArray();
			stream.Close();
			return binary;
		}

		public static FrameBase Unserialize(byte[] frame)
		{
			return Unserialize( new MemoryStream(frame) );
		}
		
		public static void Serialize(FrameBase frame, System.IO.Stream stream)
		{
			MemoryStream memory = new MemoryStream();

			frame.Serialize(memory);				
			frame.Header.TagSize = (int)memory.Position;
			frame.Header.Serialize(stream);
			memory.WriteTo(stream);
		}

		public static FrameBase Unserialize(System.IO.Stream stream)
		{
			FrameHeader header			= new FrameHeader();
			header.Unserialize(stream);
			FrameBase frame				= FrameFactory.Build(header.TagName);
			frame.Header				= header;
			frame.Unserialize(stream);
			return frame;
		}
	}
}
