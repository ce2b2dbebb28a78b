/*
 * Maps between the DataType enumeration and System.Type in both directions, with each method
 * covering the same 17 members, so a member passed through System and then Transmision comes back
 * unchanged. A value outside those members, such as an integer cast to DataType or an unlisted
 * Type, throws ArgumentException.
 */
using System;

namespace MessageCore
{
	internal sealed class Transform
	{
		/// <summary>
		/// A new DataType member needs a matching case here and in Transmision; without one, that
		/// value throws.
		/// </summary>
		public static Type System(DataType dataType)
		{
			switch(dataType)
			{
				case DataType.Boolean:
					return typeof(Boolean) ;
				case DataType.Byte:
					return typeof(Byte) ;
				case DataType.SByte:
					return typeof(SByte) ;
				case DataType.Char:
					return typeof(Char) ;
				case DataType.DateTime:
					return typeof(DateTime) ;
				case DataType.Decimal:
					return typeof(Decimal) ;
				case DataType.Single:
					return typeof(Single) ;
				case DataType.Double:
					return typeof(Double) ;
				case DataType.Int16:
					return typeof(Int16) ;
				case DataType.Int32:
					return typeof(Int32) ;
				case DataType.Int64:
					return typeof(Int64) ;
				case DataType.UInt16:
					return typeof(UInt16) ;
				case DataType.UInt32:
					return typeof(UInt32) ;
				case DataType.UInt64:
					return typeof(UInt64) ;
				case DataType.String:
					return typeof(String) ;
				case DataType.Guid:
					return typeof(Guid) ;
				// Binary is the only member that maps to an array type, byte[].
				case DataType.Binary:
					return typeof(Byte[]) ;
				default:
					throw new ArgumentException(string.Format("The parameter data type of {0} is invalid.", dataType.ToString())) ;
			}
		}
		/// <summary>
		/// Types are compared by exact equality, so a Nullable&lt;int&gt; or a derived type matches
		/// no branch and throws. The order of the checks does not matter, because each type matches
		/// at most one branch.
		/// </summary>
		public static DataType Transmision(Type type)
		{
			if (typeof(Boolean).Equals(type))
			{
				return DataType.Boolean ;
			}
			else if (typeof(Byte).Equals(type))
			{
				return DataType.Byte;
			}
			else if (typeof(SByte).Equals(type))
			{
				return DataType.SByte;
			}
			else if (typeof(Char).Equals(type))
			{
				return DataType.Char;
			}
			else if (typeof(DateTime).Equals(type))
			{
				return DataType.DateTime;
			}
			else if (typeof(Decimal).Equals(type))
			{
				return DataType.Decimal;
			}
			else if (typeof(Single).Equals(type))
			{
				return DataType.Single;
			}
			else if (typeof(Double).Equals(type))
			{
				return DataType.Double;
			}
			else if (typeof(Int16).Equals(type))
			{
				return DataType.Int16;
			}
			else if (typeof(Int32).Equals(type))
			{
				return DataType.Int32;
			}
			else if (typeof(Int64).Equals(type))
			{
				return DataType.Int64;
			}
			else if (typeof(UInt16).Equals(type))
			{
				return DataType.UInt16;
			}
			else if (typeof(UInt32).Equals(type))
			{
				return DataType.UInt32;
			}
			else if (typeof(UInt64).Equals(type))
			{
				return DataType.UInt64;
			}
			else if (typeof(String).Equals(type))
			{
				return DataType.String;
			}
			else if (typeof(Guid).Equals(type))
			{
				return DataType.Guid;
			}
			else if (typeof(Byte[]).Equals(type))
			{
				return DataType.Binary;
			}
			else
			{
				// A null type also matches no branch, but it fails on reading type.Name with
				// NullReferenceException instead of ArgumentException.
				throw new ArgumentException(string.Format("The parameter data\ttype of\t{0}\tis invalid.", type.Name)) ;
			}
		}
	}

	/// <summary>
	/// Each value is set explicitly and 17 is skipped, so each member is identified by its number,
	/// not its position in the declaration; changing a number changes the integer that any cast
	/// sees.
	/// </summary>
	public enum DataType
	{
		Boolean = 3,
		Char = 4,
		SByte = 5,
		Byte = 6,
		Int16 = 7,
		UInt16 = 8,
		Int32 = 9,
		UInt32 = 10,
		Int64 = 11,
		UInt64 = 12,
		Single = 13,
		Double = 14,
    	Decimal = 15,
		DateTime = 16,
		String = 18,
		Guid = 19,
		Binary = 20,
	}
}
