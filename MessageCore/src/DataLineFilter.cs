/*
 * Builds a new DataLine over an output ColumnSet by copying, by name, the values of matching
 * columns from one or more source rows. A column with the same name but a different type throws
 * ArgumentException, and output columns found in no source stay null. The output set is used as
 * the new row's Columns directly.
 */
using System;
using Utility;

namespace MessageCore
{
	public class DataLineFilter
	{
		private DataLineFilter()
		{
		}

		public static DataLine Filter( DataLine source, ColumnSet output)
		{
			DataLine dataLine = new DataLine();
			dataLine.Columns = output;
			
			foreach( Column column in output )
			{
				if( source.Columns.Contains(column.Name) )
				{
					if( source.Columns[column.Name].Type == column.Type )
					{
						dataLine[column.Name] = source[column.Name];
					}
					else
					{
						throw new System.ArgumentException("Type missmatch assigning types");
					}
				}
			}
			
			return dataLine; 
		}

		public static DataLine Union(System.Collections.ArrayList sources, ColumnSet output)
		{
			DataLine dataLine = new DataLine();
			dataLine.Columns = output;
			
			foreach( DataLine source in sources )
			{
				foreach( Column column in source.Columns )
				{
					if( output.Contains(column.Name) )
					{
						if( output[column.Name].Type == column.Type )
						{
							// Sources are visited in order, so a later source overwrites an
							// earlier one's value for the same column.
							dataLine[column.Name] = source[column.Name];
						}
						else
						{
							throw new System.ArgumentException("Type missmatch assigning data");
						}
					}					
				}
			}
			
			return dataLine; 
		}

		public static DataLine Union( DataLine source1, DataLine source2, ColumnSet output)
		{
			return Union( new System.Collections.ArrayList(new object[]{source1, source2}), output );
		}
	}
}
