using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Nexus.extensions
{
  public static class DataTableExtension
  {
    /// <summary>
    /// Write the results contained within a DataTable to a memory stream in CSV format.
    /// </summary>
    /// <param name="dataTable">DataTable to read from.</param>
    /// <param name="includeHeader">Should the header names be included in the memory stream.</param>
    /// <param name="separator">Character to separate fields.</param>
    /// <returns>The contents of the data table in CSV format.</returns>
    public static MemoryStream ToCSV(this DataTable dataTable, bool includeHeader, string separator)
    {
      // CSV formatted results
      var stream = new MemoryStream();

      if (includeHeader)
      {
        var headers = dataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();

        // A null column name is written as an empty field.
        string header = string.Join(separator, headers.Select(name => name ?? ""));
        header += "\r\n";

        var headerBytes = Encoding.UTF8.GetBytes(header);

        stream.Write(headerBytes, 0, headerBytes.Length);
      }

            // Select the rows and join all the items, separated by the separator between them.
            List<string> rowsStrings = dataTable.AsEnumerable()
                                        .Select(row => string.Join(separator, row.ItemArray.Select(val => string.Format("{0}", val))))
                                        .ToList();

            for (var rowIndex = 0; rowIndex < rowsStrings.Count; rowIndex++)
			{
                string rowString = rowsStrings[rowIndex];
                // The last row has no trailing CRLF, but the header always ends with one, so an
                // empty table gives just the header line.
                if (rowIndex < rowsStrings.Count - 1)
				{
					// Only need newline characters if this is a middle element
					rowString += "\r\n";
				}

				var rowBytes = Encoding.UTF8.GetBytes(rowString);
				stream.Write(rowBytes, 0, rowBytes.Length);
			}

      return stream;
    }
  }
}
