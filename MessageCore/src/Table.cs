/*
 * Holds a named table of rows that share one column set, and trims the name, class, type and
 * operation strings when they are set through the constructor or properties. The rows live in an
 * ArrayList; the indexer, Add, Insert, Remove and enumeration use it directly, and the ICollection
 * members forward to it. Implicit operators convert to and from System.Data.DataTable, turning
 * null into DBNull and back. Serialize and Unserialize write and read the four strings, then the
 * columns, then a UInt16 row count, then each row, so both must keep that order.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections;

namespace MessageCore
{
	public class Table: FrameBase, ICollection
	{
		#region Constructors
		/// <summary>
		/// Every instance goes through this constructor, including those made by the name
		/// constructor, Clone and the DataTable conversion, so each one passes the same frame tag
		/// to FrameBase.
		/// </summary>
		public Table(): base("STBL")
		{
		}
		public Table(string name): this()
		{
			// Trim throws on a null name, so callers must pass a string; surrounding whitespace is
			// dropped, so " Orders " becomes "Orders".
			this._name = name.Trim() ;
		}
		#endregion

		/// <summary>
		/// Rows are kept in insertion order and typed as object, so every read casts to DataLine.
		/// </summary>
		private ArrayList _dataLines = new ArrayList() ;
		/// <summary>
		/// Column schema; Unserialize hands this same instance to every row it reads.
		/// </summary>
		private ColumnSet _columns = new ColumnSet() ;
		private string _name = string.Empty ;
		private string _class = string.Empty ;
		private string _type = string.Empty ;
		private string _operation = string.Empty ;

		#region Properties
		public string Name 
		{
			get
			{
				return _name ;
			}
			set
			{
				this._name = value.Trim() ;
			}
		}
		public string Class
		{
			get
			{
				return _class ;
			}
			set
			{
				this._class = value.Trim() ;
			}
		}
		public string Type
		{
			get
			{
				return _type ;
			}
			set
			{
				this._type = value.Trim() ;
			}
		}
		public string Operation
		{
			get
			{
				return _operation ;
			}
			set
			{
				this._operation = value.Trim() ;
			}
		}
		/// <summary>
		/// The index must be within 0 to Count-1, or the ArrayList throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public DataLine this[int index]
		{
			get
			{
				return (DataLine)this._dataLines[index] ;
			}
			set
			{
				this._dataLines[index] = value ;
			}
		}
		public ColumnSet Columns
		{
			get
			{
				return this._columns ;
			}
			set 
			{
				this._columns = value ;
			}
		}
		/// <summary>
		/// 操作集合中元素的个数
		/// </summary>
		public int Count
		{
			get
			{
				return _dataLines.Count ;
			}
		}
		/// <summary>
		/// 获取一个值，它指示 ICollection 是否与同步该 ICollection 的副本
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return _dataLines.IsSynchronized ;
			}
		}
		/// <summary>
		/// 获取可用于同步对 ICollection 的访问的对象。
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return _dataLines.SyncRoot ;
			}
		}
		#endregion

		#region 静态操作
		/// <summary>
		/// Adds one DataColumn per Column, then copies each row by position, writing DBNull where a
		/// cell is null. For example, columns Id,Name and a row (1, null) become a DataRow holding
		/// 1 and DBNull.
		/// </summary>
		public static implicit operator DataTable(MessageCore.Table table)
		{
			DataTable dataTable = new DataTable(table.Name) ;
			foreach (Column column in table.Columns)
			{
				dataTable.Columns.Add(column.Name, column.Type) ;
			}
			foreach (DataLine dataLine in table)
			{
				DataRow dataRow = dataTable.NewRow() ;
				for (int index = 0; index < table.Columns.Count; index ++)
				{
					if (dataLine[index] == null)
					{
						dataRow[index] = System.DBNull.Value ;
					}
					else
					{
						dataRow[index] = dataLine[index] ;
					}
				}
				dataTable.Rows.Add(dataRow) ;
			}
			return dataTable ;
		}
		/// <summary>
		/// Reverses the DataTable conversion: DBNull cells become null, and every DataLine gets the
		/// same new ColumnSet named after the table.
		/// </summary>
		public static implicit operator Table(System.Data.DataTable dataTable)
		{
			Table dataPage = new Table(dataTable.TableName) ;
			ColumnSet columnSet = new ColumnSet(dataTable.TableName) ;
			foreach (System.Data.DataColumn dataColumn in dataTable.Columns)
			{
				columnSet.Add(new Column(dataColumn.ColumnName, dataColumn.DataType)) ;
			}
			dataPage.Columns = columnSet ;
			foreach (System.Data.DataRow dataRow in dataTable.Rows)
			{
				DataLine dataLine = new DataLine() ;
				dataLine.Columns = columnSet ;
				for (int index = 0; index < dataRow.Table.Columns.Count; index ++)
				{
					if (dataRow[index] == System.DBNull.Value)
					{
						dataLine[index] = null ;
					}
					else
					{
						dataLine[index] = dataRow[index] ;
					}
				}
				dataPage.Add(dataLine) ;
			}
			return dataPage ;
		}
		#endregion

		#region SerializableMethods
		public override void Serialize(Stream stream)
		{
			// The check runs before anything is written, so an oversized table leaves the stream
			// untouched rather than half written.
			if (_dataLines.Count > UInt16.MaxValue)
			{
				throw new InvalidOperationException("A table cannot hold more than 65535 rows when serialized.") ;
			}
			// Strings are written with BinaryWriter's length prefix in code page 1252; Unserialize
			// reads them with the same encoding in the same field order.
			BinaryWriter bw = new BinaryWriter(stream, Encoding.GetEncoding(1252)) ;
			bw.Write(_name) ;
			bw.Write(_class) ;
			bw.Write(_type) ;
			bw.Write(_operation) ;
			// Columns go between the header strings and the row count, and Unserialize reads them
			// back at the same point.
			_columns.Serialize(stream) ;
			// The row count is written as UInt16, so a serialized table holds at most 65535 rows.
			bw.Write((UInt16)_dataLines.Count);
			foreach(object dataLine in _dataLines)
			{
				((DataLine)dataLine).Serialize(stream) ;
			}
		}
		/// <summary>
		/// Values go straight into the fields, so unlike the property setters they are not trimmed,
		/// and the rows read are appended to any rows the table already holds.
		/// </summary>
		public override void Unserialize(Stream stream)
		{
			BinaryReader br = new BinaryReader(stream, Encoding.GetEncoding(1252)) ;
			_name = br.ReadString() ;
			_class = br.ReadString() ;
			_type = br.ReadString() ;
			_operation = br.ReadString() ;
			_columns.Deserialize(stream) ;
			// For example, a count of 3 reads three rows, and each is bound to _columns before its
			// cells are deserialized.
			UInt16 count = br.ReadUInt16();
			for(int i = 0; i < count; i++)
			{
				DataLine dataLine = new DataLine() ;
				dataLine.Columns = _columns ;
				dataLine.Deserialize(stream) ;
				this.Add(dataLine) ;
			}
		}
		#endregion

		#region 类操作
		public void Add(DataLine dataLine)
		{
			_dataLines.Add(dataLine) ;
		}
		public void Insert(int index, DataLine dataLine)
		{
			_dataLines.Insert(index, dataLine) ;
		}
		public void Remove(DataLine dataLine)
		{
			// Removes only the first matching row, as ArrayList.Remove does, and does nothing if
			// the row is absent.
			_dataLines.Remove(dataLine) ;
		}
		public void RemoveAt(int index)
		{
			_dataLines.RemoveAt(index) ;
		}
		public void Clear()
		{
			_dataLines.Clear() ;
		}
		public int IndexOf(DataLine dataLine)
		{
			return _dataLines.IndexOf(dataLine) ;
		}
		public void CopyTo(Array array, int index)
		{
			_dataLines.CopyTo(array, index) ;
		}
		public IEnumerator GetEnumerator()
		{
			return _dataLines.GetEnumerator() ;
		}
		#endregion

		#region Appearence
		/// <summary>
		/// A null, empty, "h" or "H" format adds the header line first; any other format returns
		/// only the ToString body.
		/// </summary>
		public string ToString(string format)
		{
			StringBuilder stringBuilder = new StringBuilder() ;
			if (String.IsNullOrEmpty(format) || format.ToUpper() == "H")
			{
				stringBuilder.AppendFormat("Name: {0} Class: {1} Type: {2} Operation: {3}\n",
					_name, _class, _type, _operation) ;
			}
			stringBuilder.Append(ToString()) ;
			return stringBuilder.ToString() ;
		}

		#endregion

		#region IClone interface
		/// <summary>
		/// 克隆一个表实例
		/// </summary>
		/// <returns>表实例</returns>
		public object Clone()
		{
			// The clone shares the same ColumnSet and row list objects, so adding or removing rows
			// through either table shows in both.
			return new Table()
			{
				_name = this._name,
				_class = this._class,
				_type = this._type,
				_operation = this._operation,
				_columns = this._columns,
				_dataLines = this._dataLines
			} ;
		}
		#endregion

		#region 重载方法
		/// <summary>
		/// Writes a line of column names, then one line per row with cells looked up by column
		/// name. A null cell writes nothing but keeps its comma, so columns A,B and a row (null, 5)
		/// give ",5".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder() ;
			bool fisrtNo = true ;
			foreach (Column column in _columns)
			{
				if (fisrtNo)
				{
					sb.AppendFormat("{0}", column.Name) ;
					fisrtNo = false ;
				}
				else
				{
					sb.AppendFormat(",{0}", column.Name) ;
				}
			}
			sb.Append("\n") ;
			foreach (DataLine dataLine in _dataLines)
			{
				fisrtNo = true ;
				foreach (Column column in _columns)
				{
					object o = dataLine[column.Name] ;
					if (fisrtNo)
					{
						if(o != null)
						{
							sb.AppendFormat("{0}", o.ToString()) ;
						}
						fisrtNo = false ;
					}
					else
					{
						if(o != null)
						{
							sb.AppendFormat(",{0}", o.ToString()) ;
						}
						else
						{
							sb.Append(",") ;
						}
					}
				}
				sb.AppendFormat("\n") ;
			}
			return sb.ToString() ;
		}
		#endregion
	}
}
