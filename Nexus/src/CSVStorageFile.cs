/*
 * Builds a table from stored frames for CSV output. For the HistoricalHeats, Live, Heat and Event
 * types, both the columns and the single row come from SummaryFrame. For any other type, each row
 * of Frames holds a serialized frame in column "s". The first of these sets the columns, and each
 * one becomes a row. GetDataLine fills each row by copying a frame's names and values into it.
 */
using System;
using System.Data;
using MessageCore;

namespace Nexus;

public class CSVStorageFile
{
    public DataTable Frames { get; set; }
    public Frame SummaryFrame { get; set; }
    public string PathToStore { get; set; }
    public CSVStorageFileTypeEnum CSVStorageFileType { get; set; }

    public DataTable ContentToDataTable()
    {
        Table result = new();

        Frame frame = null;

        switch (CSVStorageFileType)
        {
            case CSVStorageFileTypeEnum.HistoricalHeats:
            case CSVStorageFileTypeEnum.Live:
            case CSVStorageFileTypeEnum.Heat:
            case CSVStorageFileTypeEnum.Event:
                frame = SummaryFrame;
                break;

            default:
                // Only the first stored frame defines the columns. If Frames is null or has no
                // rows, frame stays null and the method returns an empty table.
                if (Frames != null && Frames.Rows.Count > 0)
                {
                    frame = Helper.GenerateFrameFromXML(Frames.Rows[0]["s"].ToString()).Frame;
                }
                break;
        }

        // A null SummaryFrame also ends here, giving a table with no columns and no rows.
        if (frame != null)
        {
            foreach (string item in frame.NameArray)
            {
                Type colType = frame.GetInputType(item);

                Column col = new(item, colType);

                result.Columns.Add(col);
            }

            switch (CSVStorageFileType)
            {
                case CSVStorageFileTypeEnum.HistoricalHeats:
                case CSVStorageFileTypeEnum.Live:
                case CSVStorageFileTypeEnum.Heat:
                case CSVStorageFileTypeEnum.Event:
                    result.Add(GetDataLine(result.Columns, frame));
                    break;

                default:
                    // Every later frame is assumed to carry the same names as the first. Its
                    // values are written by name into the columns built from frame.
                    foreach (DataRow drFrame in Frames.Rows)
                    {
                        FrameContainer f = Helper.GenerateFrameFromXML(drFrame["s"].ToString());
                        result.Add(GetDataLine(result.Columns, f.Frame));
                    }
                    break;
            }
        }

        return result;
    }

    private static DataLine GetDataLine(ColumnSet columnSet, Frame f)
    {
        DataLine line = new() { Columns = columnSet };

        // NameArray and ValueArray are read as parallel lists, so the value at index i belongs to
        // the name at index i.
        for (int i = 0; i < f.NameArray.Count; i++)
        {
            string key = (string)f.NameArray[i];
            object value = f.ValueArray[i];
            line[key] = value;
        }

        return line;
    }
}
