/*
 * Holds one row of values aligned by position with a ColumnSet. Serialize writes a count of null
 * fields, the gaps between null positions as 7-bit integers, then each non-null value through
 * BinaryDataWriter. Deserialize rebuilds the null positions from those gaps and reads the
 * remaining fields using each column's type. Columns must be set before Deserialize so the value
 * array exists with the right length.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;

namespace MessageCore
{
	/// <summary>
	/// Summary description for the Row handling class.
	/// </summary>
	public sealed class DataLine
	{
		private ColumnSet		_columns;
		private object[]		_dataLine;
		public DataLine() 
		{
		}

		/// <summary>
		/// Total fields in the Row
		/// </summary>
		public int Count
		{
			get
			{
				return _dataLine.Length;
			}
		}
			
		public ColumnSet Columns
		{
			get
			{
				return _columns;
			}
			set
			{
				// The value array is reallocated to all nulls when none exists yet or the column
				// count differs; with an equal count, existing values are kept.
				if( _dataLine == null )
				{
					_columns = value;
					this.Initialize();
				}
				else if( _dataLine.Length == value.Count )
				{
					_columns = value;				
				}
				else			
				{		
					_columns = value;

					this.Initialize();
				}
			}
		}

		/// <summary>
		/// Provides indexed access to the field at a certain index.
		/// </summary>
		public object this[int index]
		{
			get
			{
				return _dataLine[index];
			}
			set
			{
				_dataLine[index] = value;
			}

		} 		

		/// <summary>
		/// Provides access to a field by name.
		/// </summary>
		public object this[string name]
		{
			get
			{
				// An unknown name gives index -1 and so an IndexOutOfRangeException.
				return _dataLine[_columns.IndexOf(_columns[name])]; 
			}
			set
			{
				_dataLine[_columns.IndexOf(_columns[name])] = value;
			}
		}
		
		public void Initialize()
		{
			if( _columns != null && _columns.Count >= 1 )
			{
				_dataLine = new object[_columns.Count];
		
				for( int index = 0; index < _columns.Count; index++ )
				{
					_dataLine[index] = null;
				}
			}
		}

		public void Initialize(int size)
		{			
			// This detaches the row from any ColumnSet, so name access and Serialize need Columns
			// set again.
			_columns = null;
			_dataLine = new object[size];
			
			for( int index = 0; index < size; index++ )
			{
				_dataLine[index] = null;
			}
		}
		
		public void Serialize(System.IO.Stream stream)
		{
			BinaryDataWriter writer = new BinaryDataWriter(stream);			
			SortedList nullLookup = new SortedList();	
			
			int nullCount = 0;
			
			for( int index = 0; index < _columns.Count; index++ )
			{				
				// Each entry records the distance from the previous null, because nullCount counts
				// every index since the last one: nulls at 2 and 5 store 2 and then 3.
				if( _dataLine[index] == null )
				{
					//add the null at this position
					nullLookup.Add(index, nullCount);		
					
					//reset the null count.
					nullCount = 0;			
				}

				nullCount++;
			}
	
			//Write to the sream the dictionary count
			writer.Write7BitEncodedInt(nullLookup.Count);

			//Write the nulls out
			for( int index = 0; index < nullLookup.Count; index++ )
			{
				writer.Write7BitEncodedInt((int)nullLookup.GetByIndex(index));
			}
						
			//write the data out
			for( int index = 0; index < _columns.Count; index++ )
			{
				if( !nullLookup.ContainsKey(index) )
				{
					// The value's runtime type picks the encoding here, while Deserialize uses the
					// column's type, so the two must map to the same DataType.
					writer.Write(_dataLine[index]);
				}
			}		
		}

		public void Deserialize(System.IO.Stream stream)
		{	
			BinaryDataReader reader = new BinaryDataReader(stream);
			SortedList nullLookup = new SortedList();
			
			int nullCount = reader.Read7BitEncodedInt();				
			int runningIndex = 0;

			for( int index = 0; index < nullCount; index++ )
			{
				int newNull = reader.Read7BitEncodedInt();
				// Summing the gaps restores absolute positions: 2 then 3 yields 2 and 5.
				runningIndex += newNull;
				nullLookup.Add(runningIndex, newNull);
			}

			for( int index = 0; index < _columns.Count; index++ )
			{												
				if( nullLookup.ContainsKey(index) )
				{
					_dataLine[index] = null;
				}
				else
				{
					_dataLine[index] = reader.Read(Transform.Transmision(_columns[index].Type));
				}	
			}
		}
	
		public object[] ToArray()
		{
			// The internal array itself is returned, so changes made through it alter this row.
			return this._dataLine;
		}

		public void FromArray(object[] data)
		{
			this._dataLine = data;
		}

		public object Copy()
		{
			DataLine copy = new DataLine();
			copy.Columns = (ColumnSet) _columns.Copy();
		
			copy._dataLine = new object[_dataLine.Length];
			
			_dataLine.CopyTo(copy._dataLine, 0);

			return copy;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			bool first = true;

			if( _columns != null )
			{
				foreach( Column column in _columns )
				{
					if(first)
					{
						builder.AppendFormat("{0}", column.Name);
						first = false;
					}
					else
					{
						builder.AppendFormat(",{0}", column.Name);
					}			
				}
				builder.Append("\n");
			}

			first = true;

			for( int index = 0; index < _dataLine.Length; index++ )
			{
				object data = _dataLine[index];
				
				if(first)
				{
					if( data != null )
					{
						builder.AppendFormat("{0}", data.ToString());
					}
					first = false;
				}
				else if( data != null )
				{
					// A null field shows as an empty slot, so the values null, 5, null print as
					// ",5,".
					builder.AppendFormat(",{0}", data.ToString());
				}
				else
				{
					builder.Append(",");
				}				
			}
			builder.AppendFormat("\n");

			return builder.ToString();
		}
	}
}
