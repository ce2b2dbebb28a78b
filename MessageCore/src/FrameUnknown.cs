using System;
using System.IO;

namespace MessageCore
{
	/// <summary>
	/// An Unkown frame that buffers its data upon unserialization and writes it back upon serialization, it maintains its header for future serilization.
	/// </summary>
	public sealed class FrameUnknown : FrameBase
	{
		private byte[]		_data;			///< all the other data buffered into an array of bytes.
		internal FrameUnknown(string tag): 
			base(tag)
		{
		
		}
		
		/// <summary>
		/// Writes back the buffered body unchanged so unknown tags pass through. Unserialize must
		/// run first.
		/// </summary>
		public override void Serialize(System.IO.Stream stream)
		{
			stream.Write(_data, 0, _data.Length);
		}
		
		/// <summary>
		/// Reads exactly TagSize bytes in chunks of at most 81920, so a large declared size is not
		/// allocated up front. A short stream throws.
		/// </summary>
		public override void Unserialize(System.IO.Stream stream)
		{	
			int remaining = Header.TagSize;

			if( remaining < 0 )
			{
				throw new InvalidMessageException("Corrupt header, tag size can't be negative.");
			}

			MemoryStream memory = new MemoryStream();
			byte[] buffer = new byte[Math.Min(remaining, 81920)];

			while( remaining > 0 )
			{
				int read = stream.Read(buffer, 0, Math.Min(remaining, buffer.Length));

				if( read <= 0 )
				{
					throw new InvalidMessageException("Corrupt frame, the data is shorter than the tag size.");
				}

				memory.Write(buffer, 0, read);
				remaining -= read;
			}

			_data = memory.ToArray();
		}
	}
}
