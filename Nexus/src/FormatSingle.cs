/*
 * Truncates positive numbers toward zero: four decimals below 1, one fewer per tenfold band up to
 * 1000, whole numbers above that.
 */
using System;

namespace Nexus
{
    public sealed class FormatSingle
    {
        FormatSingle()
        {
        }

        public static double Transform(double number)
        {
            // Zero and negative inputs skip every band and return unchanged; for example 12.3456
            // gives Math.Floor(1234.56) / 100 = 12.34.
            if (number > 0)
            {
                if (number < 1)
                    number = Math.Floor(number * 10000) / 10000;
                else if (number < 10)
                    number = Math.Floor(number * 1000) / 1000;
                else if (number < 100)
                    number = Math.Floor(number * 100) / 100;
                else if (number < 1000)
                    number = Math.Floor(number * 10) / 10;
                else
                    number = Math.Floor(number);
            }
            return number;
        }
    }
}
