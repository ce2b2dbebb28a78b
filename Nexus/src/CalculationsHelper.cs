/*
 * Computes the population standard deviation of a float array: GetAverage gives the mean, then the
 * result is the square root of the mean squared deviation.
 */
using System;
using System.Globalization;

namespace Nexus
{
    public class CalculationsHelper
    {
        #region Static Methods

        public static float GetStandardDeviation(float[] values)
        {
            float stdDev = 0;
            double average = 0.0;
            double sum = 0.0;
            int count = 0;

            try
            {
                count = values.Length;
                // An empty array returns 0 before GetAverage could divide by zero.
                if (count == 0)
                {
                    return stdDev;
                }

                average = GetAverage(values);

                for (int i = 0; i < count; i++) 
                {
                    sum += System.Math.Pow(values[i] - average, 2);
                }


                // Divides by count, not count - 1. For 2, 4, 4, 4, 5, 5, 7, 9 the mean is 5, the
                // squared deviations sum to 32, and sqrt(32 / 8) gives 2.
                stdDev = System.Convert.ToSingle(System.Math.Sqrt(sum/((double)count)), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw;
            }

            return stdDev;
        }

        private static double GetAverage(float[] values)
        {
            double total = 0;

            for (int i = 0; i < values.Length; i++)
            {
                total += values[i];
            }

            return total / values.Length;
        }

        #endregion
    }
}
