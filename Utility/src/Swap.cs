/*
 * Reverses the byte order of 16-, 32- and 64-bit integers. Each method rearranges a local copy of
 * its argument through a byte or word pointer and returns that copy.
 */
using System;

namespace Utility {
	public class Swap {
		public static unsafe Int64 Int64(Int64 val)
		{
			// Swaps the two 32-bit halves and byte-reverses each one through Int32, which reverses
			// all eight bytes.
			Int32 *val_ptr_ = (Int32*)&val;
			Int32 tmp = Int32(*val_ptr_);
			*val_ptr_ = Int32(val_ptr_[1]);
			val_ptr_[1] = tmp;
			return val;
		}
		[CLSCompliant(false)]
		public static unsafe UInt64 UInt64(UInt64 val)
		{
			UInt32 *val_ptr =(UInt32*) &val;
			UInt32 tmp = UInt32(*val_ptr);
			*val_ptr = UInt32(val_ptr[1]);
			val_ptr[1] = tmp;
			return val;
		}
	
		public static unsafe Int32 Int32(Int32 val)
		{
			byte* p = (byte*)&val;
			// Swaps the outer bytes 0 and 3, then the inner bytes 1 and 2, so 0x11223344 becomes
			// 0x44332211.
			byte c = p[3];
			p[3] = *p;
			*p = c;
			c = p[2];
			p[2] = p[1];
			p[1] = c;
			return val;
		}
		[CLSCompliant(false)]
		public static unsafe UInt32 UInt32(UInt32 val)
		{
			byte *p = (byte*)&val;
			byte c = p[3];
			p[3] = *p;
			*p = c;
			c = p[2];
			p[2] = p[1];
			p[1] = c;
			return val;
		}
		public static unsafe Int16 Int16(Int16 val)
		{
			byte *p = (byte*)&val;
			// Exchanges the two bytes, so 0x1234 becomes 0x3412.
			byte c = p[1];
			p[1] = *p;
			*p = c;
			return val;
		}
		[CLSCompliant(false)]
		public static unsafe UInt16 UInt16(UInt16 val)
		{
			byte *p = (byte*)&val;
			byte c = p[1];
			p[1] = *p;
			*p = c;
			return val;
		}
		
	}
}
