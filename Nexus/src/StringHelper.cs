/*
 * Supplies static string helpers: a null-or-empty test and a lazy splitter that yields consecutive
 * fixed-size substrings.
 */
using System;
using System.Collections.Generic;


namespace Nexus
{
    #region StringHelper

    public sealed class StringHelper
    {

        #region Constructors (Private)

        private StringHelper()
        {
        }

        #endregion Constructors


        #region Methods (Public)

        public static bool IsNullOrEmpty(String s)
        {
            if (s != null && s.Length > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Iterator, so nothing runs until enumeration; default size is 16384.
        /// </summary>
        public static IEnumerable<String> Split(String s, int size = 1 << 14)
        {
            int offset = 0;
            int i;

            // Length 10, size 4 yields [0,4), [4,8), then remainder [8,10); shorter strings yield
            // once, whole.
            if (s.Length > size)
                for (i = size; i < s.Length; i = offset + size)
                {
                    yield return s.Substring(offset, size);
                    offset = i;
                }

            yield return s.Substring(offset);            
        }


        #endregion Methods

    } // StringHelper 

    #endregion StringHelper
}
