/*
 * Declares the library's exception types, each deriving from MessageCoreException and in turn from
 * ApplicationException, so a caller can catch every library error with one handler. Each type
 * offers the usual empty, message, and message-plus-inner constructors.
 */
using System;

namespace MessageCore
{
	/// <summary>
	/// Base class for the exceptions of the message library.
	/// </summary>
	public class MessageCoreException : ApplicationException
	{
		public MessageCoreException(){}
		public MessageCoreException(string message) : base(message) {}
		public MessageCoreException(string message, Exception inner) : base(message, inner) {}
	}

	/// <summary>
	/// Inside namespace MessageCore, the unqualified name NotImplementedException resolves to this
	/// type rather than System.NotImplementedException, so Composite's version check throws this
	/// one.
	/// </summary>
	public class NotImplementedException : MessageCoreException
	{
		public NotImplementedException(){}
		public NotImplementedException(string message) : base(message) {}
		public NotImplementedException(string message, Exception inner) : base(message, inner) {}
	}

	public class MessageNotFoundException : MessageCoreException
	{
		public MessageNotFoundException(){}
		public MessageNotFoundException(string message) : base(message) {}
		public MessageNotFoundException(string message, Exception inner) : base(message, inner) {}
	}

	public class InvalidFrameException : MessageCoreException
	{
		public InvalidFrameException(){}
		public InvalidFrameException(string message) : base(message) {}
		public InvalidFrameException(string message, Exception inner) : base(message, inner) {}
	}

	public class InvalidMessageException : MessageCoreException
	{
		public InvalidMessageException(){}
		public InvalidMessageException(string message) : base(message) {}
		public InvalidMessageException(string message, Exception inner) : base(message, inner) {}
	}
}
