/*
 * Runs a caller-supplied Try-style parser only when the input is non-empty, giving null or a
 * default for empty or null input, and clones objects by serializing them into memory and reading
 * them back.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Nexus
{
    public static class Extensions
    {
        /// <summary>
        /// Matches the shape of framework methods such as int.TryParse, so they can be passed
        /// directly.
        /// </summary>
        public delegate bool TryDelegate<T>(string s, out T result);

        /// <summary>
        /// An empty or null string counts as success with a null result. On parse failure the
        /// result is still set to the delegate's output.
        /// </summary>
        public static bool TryParseNullable<T>(string s, out Nullable<T> result, TryDelegate<T> tryDelegate) where T : struct
        {
            T value;
            if (string.IsNullOrEmpty(s))
            {
                result = null;
                return true;
            }
            else
            {
                bool returnValue = tryDelegate(s, out value);
                result = value;
                return returnValue;
            }
        }

        /// <summary>
        /// Empty or null input returns true with defaultResult; otherwise the delegate's output is
        /// stored even when parsing fails, so callers must check the return value.
        /// </summary>
        public static bool TryParse<T>(string s, out T result, TryDelegate<T> tryDelegate, T defaultResult) where T : struct
        {
            T value;
            if (string.IsNullOrEmpty(s))
            {
                result = defaultResult;
                return true;
            }
            else
            {
                bool returnValue = tryDelegate(s, out value);
                result = value;
                return returnValue;
            }
        }

        /// <summary>
        /// Here a parse failure gives null, so empty and unparsable input look the same to the
        /// caller.
        /// </summary>
        public static Nullable<T> ParseNullable<T>(string s, TryDelegate<T> tryDelegate)
            where T : struct
        {
            T value;
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            else
            {
                if (tryDelegate(s, out value))
                    return value;
                else
                    return null;
            }
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// BinaryFormatter requires obj and everything it references to be [Serializable],
        /// otherwise a SerializationException is thrown.
        /// </summary>
        public static T DeepClone<T>(this T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                // Rewinds the stream; otherwise Deserialize would start reading at the end of the
                // written data.
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }
    }

}
