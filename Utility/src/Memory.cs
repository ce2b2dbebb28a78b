/*
 * Byte-array helpers that compare, copy, search and zero ranges through pinned pointers. Compare,
 * Copy and Clear walk a range four bytes at a time as int values, then finish the leftover zero to
 * three bytes one by one. FindByte steps one byte at a time and FindShort two. Range checks run
 * before the arrays are pinned, so the pointer loops stay inside the checked lengths. The methods
 * share no state.
 */
using System;

namespace Utility {
	public class Memory {
		// b1 == b2 => true

		public static unsafe bool Compare(byte[] b1, byte[] b2, int count)
		{
			// Compares the first count bytes of both arrays, and count must fit both lengths. For
			// count 10, the int loop runs twice over bytes 0-7 and the byte loop then checks bytes
			// 8 and 9.
			if (count < 0 || b1.Length < count || b2.Length < count)
				throw new System.ArgumentException();
			fixed (byte* b1_ptr_ = b1, b2_ptr_ = b2)
			{
				byte* p1 = b1_ptr_, p2 = b2_ptr_;
				for (int i = count >> 2; i != 0; i--)
				{
					if (*(int*)p2 != *(int*)p1)
						return false;
					p2 += 4;
					p1 += 4;
				}
				// Keeps only the bytes left over after the whole int steps.
				count &= 3;
				for (; count != 0; count--)
				{
					if (*p2 != *p1)
						return false;
					p2++;
					p1++;
				}
			}
			return true;
		}

		/// <summary>
		/// Same int-then-byte comparison, but starting at b1Index and b2Index. The length test is
		/// written as Length - index, which cannot overflow once the index is known to be
		/// non-negative.
		/// </summary>
		public static unsafe bool Compare(byte[] b1, int b1Index, byte[] b2, int b2Index, int count)
		{
			if ( b1 == null || b1Index < 0 ||
				 b2 == null || b2Index < 0 ||
				 count < 0 )
				throw new System.ArgumentException();
			if (b1.Length - b1Index < count || b2.Length - b2Index < count)
				throw new System.ArgumentException();
			fixed (byte* b1_ptr_ = b1, b2_ptr_ = b2)
			{
				byte* p1 = b1_ptr_ + b1Index, p2 = b2_ptr_ + b2Index;
				for (int i = count >> 2; i != 0; i--)
				{
					if (*(int*)p2 != *(int*)p1)
						return false;
					p2 += 4;
					p1 += 4;
				}
				count &= 3;
				for (; count != 0; count--)
				{
					if (*p2 != *p1)
						return false;
					p2++;
					p1++;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies the first count bytes from src into dst with the same int-then-byte stepping, and
		/// bytes of dst past count are left as they were.
		/// </summary>
		public static unsafe void Copy(byte[] src, byte[] dst, int count)
		{
			if (count < 0 || src.Length < count || dst.Length < count)
				throw new System.ArgumentException();
			fixed (byte* src_ptr_ = src, dst_ptr_ = dst)
			{
				byte* sp = src_ptr_, dp = dst_ptr_;
				for (int i = count >> 2; i != 0; i--)
				{
					*(int*)dp = *(int*)sp;
					dp += 4;
					sp += 4;
				}
				count &= 3;
				for (; count != 0; count--)
				{
					*dp = *sp;
					dp++;
					sp++;
				}
			}
		}

		public static unsafe void Copy(byte[] src, int srcIndex, byte[] dst, int dstIndex, int count)
		{
			if (src == null || srcIndex < 0 ||
				dst == null || dstIndex < 0 ||
				count < 0)
				throw new System.ArgumentException();
			// Both ranges must lie inside their arrays before any pointer is formed.
			if (src.Length - srcIndex < count || dst.Length - dstIndex < count)
				throw new System.ArgumentException();
			fixed (byte* src_ptr_ = src, dst_ptr_ = dst)
			{
				byte* sp = src_ptr_ + srcIndex, dp = dst_ptr_ + dstIndex;
				for (int i = count >> 2; i != 0; i--)
				{
					*(int*)dp = *(int*)sp;
					dp += 4;
					sp += 4;
				}
				count &= 3;
				for (; count != 0; count--)
				{
					*dp = *sp;
					dp++;
					sp++;
				}
			}
		}

		/// <summary>
		/// Returns the distance from index to the first byte equal to val, not its array position,
		/// or -1 if there is none. An index equal to Length searches nothing and yields -1.
		/// </summary>
		public static unsafe int FindByte(byte[] src, byte val, int index)
		{
			int i;
			int count = src.Length;
			if (index > count)
				throw new System.ArgumentException();
			fixed (byte* sp_ = src)
			{
				byte* tmp_ = &sp_[index];
				for (i = index; i < count; i++)
				{
					if (*tmp_ == val)
						return i - index;
					tmp_++;
				}
			}
			return -1;
		}

		public static unsafe int FindShort(byte[] src, short val, int index)
		{
			int i;
			int count = src.Length;
			if (index > count)
				throw new System.ArgumentException();
			fixed (byte* sp_ = src)
			{
				byte* tmp_ = &sp_[index];
				// Only whole two-byte pairs from index are read, in native byte order. With Length
				// 7 and index 1 there are 3 pairs, and a match in the second pair leaves i at 2,
				// giving (3 - 2) * 2 = 2, the byte offset from index.
				for (i = (count - index) >> 1; i != 0; i--)
				{
					if (*(short*)tmp_ == val)
						return (((count - index) >> 1) - i) * 2;
					tmp_ += 2;
				}
			}
			return -1;
		}

		/// <summary>
		/// Zeroes bytes from begin up to but not including end. Begin 2 and end 9 give one int
		/// write over bytes 2-5, then byte writes for bytes 6-8.
		/// </summary>
		public static unsafe void Clear(byte[] src, int begin, int end)
		{
			if (begin > end || begin > src.Length || end > src.Length)
				throw new System.ArgumentException();
			fixed (byte* sp_ = src)
			{
				byte* tmp_ = &sp_[begin];
				int count = end - begin;
				for (int i = count >> 2; i != 0; i--)
				{
					*(int*)tmp_ = 0;
					tmp_ += 4;
				}
				count &= 3;
				for (; count != 0; count--)
				{
					*tmp_ = 0;
					tmp_++;
				}
			}
		}
	}
}
