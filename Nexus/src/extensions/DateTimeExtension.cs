using System;

namespace Nexus.extensions
{
  public static class DateTimeExtension
  {
    /// <summary>
    /// Return an IS0 8601 formatted string that can be used
    /// as an argument in a Java Script constructor.
    /// </summary>
    /// <param name="dateTime">An instance of the DateTime class to reformat.</param>
    /// <returns>An IS0 8601 formatted <see cref="string"/> instance.</returns>
    public static string ToDateTimeIso(this DateTime dateTime)
    {
      // ensure the timestamp is in UTC
      if (dateTime.Kind != DateTimeKind.Utc)
      {
        // Local values are converted to UTC; unspecified values are only relabelled as UTC.
        dateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
      }

      return dateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'sszzz");
    }

    public static string ToIsoSafeFormat(this DateTime dateTime, bool removeMinutesAndSeconds = false)
    {
      if (removeMinutesAndSeconds)
			{
        // The new DateTime keeps the source Kind and is then brought to UTC below; for example
        // 14:37:22 becomes 14:00:00.
        dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind);
			}

      // ensure the timestamp is in UTC
      if (dateTime.Kind != DateTimeKind.Utc)
      {
        dateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
      }

      // The 'Z' is literal text, so the output always claims UTC whatever the source kind was.
      return dateTime.ToString("yyyyMMdd'T'HHmmss'Z'");
    }
  }
}
