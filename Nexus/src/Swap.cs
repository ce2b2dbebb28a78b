/*
 * Reverses the byte order of 16-, 32- and 64-bit values, converting between little- and big-endian
 * layouts. Each method rewrites the bytes of its by-value argument through an unsafe pointer and
 * returns that copy, so the caller's variable is unchanged. Compiling requires unsafe code to be
 * enabled.
 */
using System;

namespace Nexus
{
    #region Swap

    public sealed class Swap
    {

        #region Constructors (private)

        private Swap()
        {
        }

        #endregion Constructors


        #region Methods (Public)

        /// <summary>
        /// Swaps outer bytes 0 and 3, then inner bytes 1 and 2: 0x11223344 becomes 0x44332211.
        /// </summary>
        public static unsafe Int32 Int32(Int32 number)
        {
            byte* b = (byte*)&number;
            byte bSave;


            bSave = b[3];
            b[3] = b[0];
            b[0] = bSave;

            bSave = b[2];
            b[2] = b[1];
            b[1] = bSave;

            return number;
        }

        [CLSCompliant(false)]
        public static unsafe UInt64 UInt64(UInt64 number)
        {
            uint* u = (uint*)&number;
            uint uSave;



            // Byte-swaps each 32-bit half and exchanges the halves, reversing all eight bytes:
            // 0x0102030405060708 becomes 0x0807060504030201.
            uSave = UInt32(*u);
            *u = UInt32(*(u + 1));
            *(u + 1) = uSave;

            return number;
        }

        [CLSCompliant(false)]
        public static unsafe UInt32 UInt32(UInt32 number)
        {
            byte* b = (byte*)&number;
            byte bSave;


            bSave = b[3];
            b[3] = b[0];
            b[0] = bSave;

            bSave = b[2];
            b[2] = b[1];
            b[1] = bSave;

            return number;
        }


        /// <summary>
        /// Reverses the raw bit pattern, so the result can be an unrelated or NaN float.
        /// </summary>
        public static unsafe Single Single(Single number)
        {
            byte* b = (byte*)&number;
            byte bSave;


            bSave = b[3];
            b[3] = b[0];
            b[0] = bSave;

            bSave = b[2];
            b[2] = b[1];
            b[1] = bSave;

            return number;
        }

        /// <summary>
        /// Exchanges both bytes: 0x1234 becomes 0x3412.
        /// </summary>
        public static unsafe Int16 Int16(Int16 number)
        {
            byte* b = (byte*)&number;
            byte bSave;


            bSave = b[1];
            b[1] = b[0];
            b[0] = bSave;

            return number;
        }

        [CLSCompliant(false)]
        public static unsafe UInt16 UInt16(UInt16 number)
        {
            byte* b = (byte*)&number;
            byte bSave;


            bSave = b[1];
            b[1] = b[0];
            b[0] = bSave;

            return number;
        }
        #endregion


    }

    #endregion Swap
    }
