namespace MessageCore
{
	/// <summary>
	/// A Factory class that builds and object from the data presented to it.  The object that is built is the extension of FrameBase.
	/// You can then parse the tag name "FrameBase.Header.TagName", switch on the result, then case the the frameBase to its real type in the switch.
	/// </summary>
	sealed internal class FrameFactory
	{
		private static FrameFactory _instance = new FrameFactory();

		private FrameFactory()
		{
		}

		/// <summary>
		/// Matching is case-sensitive. Any other tag yields a FrameUnknown, which keeps its raw
		/// bytes so it can be written back.
		/// </summary>
		public static FrameBase Build(string tag)
		{
			FrameBase result;

			switch( tag )
			{			
				case "STBL":
					result = new Table();
					break;

				case "CPST":
					result = new Composite();
					break;
					
				default :
					result = new FrameUnknown(tag);
					break;		
				}

			return result;
		}
	}
}
