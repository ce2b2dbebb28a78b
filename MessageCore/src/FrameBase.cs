using System;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// All messages held within a MessageSet or FrameSet, either CPST or STBL implement this base class to support FrameFactory
	/// and mimic a simple messaging structure.
	/// It is very difficult to do polymorphism in c# then deserialize without this approach.
	/// </summary>	
	public abstract class FrameBase	
	{
		private FrameHeader _header = new FrameHeader();

		/// <summary>
		/// The tag must be exactly 4 characters. It is stored as ASCII bytes in the header.
		/// </summary>
		internal FrameBase(string tag)
		{
			tag.Trim();

			if( tag.Length != 4 )
			{
				throw new InvalidFrameException("Invalid frame type: '" + tag + "', it must be 4 characters long.");          
			}

			_header.Tag = new byte[4];
			System.Text.Encoding.ASCII.GetBytes(tag, 0, 4, _header.Tag, 0);
		}

		/// <summary>
		/// the headers unserialize method has to be called first, then read all the headers frames in a simple while loop
		/// each frame is created by the Frame factory, then once all the frames are created then finally it can be cast to the actual frame leaving all the 
		/// data intact.
		/// </summary>
		/// <param name="stream">the stream holding the frame data.</param>
		public abstract void Serialize(System.IO.Stream stream);
		/// <summary>
		/// Serialize writes only the body, and callers write the header after measuring it.
		/// Unserialize runs after the caller has read the header and assigned it through Header.
		/// </summary>
		public abstract void Unserialize(System.IO.Stream stream);
		
		internal FrameHeader Header
		{
			get
			{ 
				return _header; 
			}
			set
			{ 
				_header = value; 
			}
		}	
	}
}
