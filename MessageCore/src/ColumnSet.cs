/*
 * An ordered, name-keyed collection of Column definitions. An ArrayList keeps position and a
 * Hashtable maps each name to its Column; every mutating member updates both so that lookups by
 * name and by index agree. Serialize writes a ushort count, then a type byte and name per column.
 * Deserialize reads the same layout and appends each column through Add.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// Summary description for the ColumnSet class.
	/// </summary>
	public sealed class ColumnSet : ICollection
	{
		
		public ColumnSet() : this("CoulmnSet")
		{ }
		
		/// <summary>
		/// The position order here is the order values take in a DataLine row and on the wire.
		/// </summary>
		private ArrayList _columns = new ArrayList();
		private Hashtable _hash = new Hashtable();
		private string _name = string.Empty;

		/// <summary>
		/// Constructor for a column set.
		/// </summary>
		public ColumnSet( string name )
		{
			_name = name;
		}

		/// <summary>
		/// Provides indexed access to the Column at a certain index.
		/// </summary>
		public Column this[int index]
		{
			get
			{
				return (Column)_columns[index];
			}
			set
			{
				Column old = (Column)_columns[index];
				_hash.Remove(old.Name);
				// The old name's entry is dropped before the new one is added, so replacing a
				// column under a new name leaves no stale lookup.
				_hash[value.Name] = value;
				_columns[index] = value;
			}
		} 		

		/// <summary>
		/// Provides access to a Column by name.
		/// </summary>
		public Column this[string name]
		{
			get
			{
				return (Column)_hash[name];
			}
			set
			{
				Column old = (Column)_hash[name];
				if( old != null )
				{
					_columns[_columns.IndexOf(old)] = value;
				}
				else
				{
					_columns.Add(value);
				}
				// The hash key is the indexer argument, not value.Name, and an unknown name
				// appends the column at the end.
				_hash[name] = value;
			}
		}

		/// <summary>
		/// Count of fields in the table
		/// </summary>
		public int Count
		{
			get
			{
				return _columns.Count;
			}
		}

		//Implementation required for ICollection
		public bool IsSynchronized
		{
			get
			{
				return _columns.IsSynchronized;
			}
		}

		//Implementation required for ICollection
		public object SyncRoot
		{
			get
			{
				return _columns.SyncRoot;
			}
		}

		public void Serialize(System.IO.Stream stream)
		{				
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream, System.Text.Encoding.GetEncoding(1252));
			writer.Write((ushort) _columns.Count );
            																		
			foreach( Column field in _columns )
			{
				writer.Write ((byte) Transform.Transmision(field.Type));
				writer.Write( field.Name );				
			}
		}

		public void Deserialize(System.IO.Stream stream)
		{					
			System.IO.BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.GetEncoding(1252));
			int size = reader.ReadUInt16();

			for( int index = 0; index < size; index++ )
			{				
				// The type byte comes before the name, matching Serialize and Column.Unserialize.
				System.Type type = Transform.System((DataType) reader.ReadByte());
				string name = reader.ReadString();
				// Columns are appended to any already present, and a name already held throws
				// ArgumentException from Add.
				this.Add(new Column(name, type));
			}
		}

		public void Add(string name, System.Type type)
		{
			this.Add( new Column(name, type) );
		}

		public void Add(Column column)
		{			
			// Names are unique: a repeat throws before either store is touched, which keeps both
			// in step.
			if( _hash.ContainsKey(column.Name) )
			{
				throw new ArgumentException("Variable already defined");
			}
            
			_hash.Add(column.Name, column);
			_columns.Add(column);
		}

		public void Add(ColumnSet columns)
		{
			foreach( Column column in columns )
			{
				Add(column);
			}
		}

		public void Insert(int index, Column column)
		{
			if( _hash.ContainsKey(column.Name) )
			{
				throw new ArgumentException("Variable already defined");
			}
            
			_hash.Add(column.Name, column);
			_columns.Insert(index, column);
		}

		public void Remove(Column column)
		{
			_columns.Remove(column);
			_hash.Remove(column.Name);
		}

		public void RemoveAt(int index)
		{
			Column column = (Column)_columns[index];
			_columns.RemoveAt(index);
			_hash.Remove(column.Name);
		}

		public bool Contains(Column column)
		{
			return _columns.Contains(column);
		}

		public bool Contains(string name)
		{
			return _hash.ContainsKey(name);
		}

		public void Clear()
		{
			_columns.Clear();
			_hash.Clear();
		}

		public object Copy()
		{
			// The copy carries the default set name rather than this set's name, and holds new
			// Column objects, so edits to it do not reach this set.
			ColumnSet copy = new ColumnSet();
			
			foreach( Column field in _columns )
			{
				copy.Add( new Column(field.Name, field.Type) );
			}

			return copy;
		}

		public int IndexOf(Column column)
		{
			return _columns.IndexOf(column);
		}

		public int IndexOf(string column)
		{
			// An unknown name gives a null lookup, which IndexOf reports as -1.
			return _columns.IndexOf(_hash[column]);
		}

		//Implementation required for ICollection.
		public void CopyTo(Array array, int index)
		{
			_columns.CopyTo(array, index);
		}

		//Implementation required for ICollection.
		public IEnumerator GetEnumerator()
		{
			return _columns.GetEnumerator();
		}
	}
}
