/*
 * Maps enum member names to values without regard to case, building the table once per TTarget in
 * the static constructor; Convert throws KeyNotFoundException for an unknown name.
 */
using System;
using System.Linq;
using StringComparer = System.StringComparer;
using System.Collections.Generic;

namespace Nexus
{
    public static class EnumHelpers<TTarget>
    {
        private static readonly Dictionary<string, TTarget> Dict;

        static EnumHelpers()
        {
            Dict = Enum.GetNames(typeof(TTarget))
                .ToDictionary(x => x, x => (TTarget)Enum.Parse(typeof(TTarget), x), StringComparer.OrdinalIgnoreCase);
        }

        public static TTarget Convert(string value)
        {
            return Dict[value];
        }
    }
}
