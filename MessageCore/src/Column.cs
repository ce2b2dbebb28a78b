/*
 * Holds one column's name and .NET type. Serialize writes the type as a single DataType byte
 * followed by the name string, and Unserialize reads those two fields back in the same order.
 */
using System;
using System.IO;
using System.Text;

namespace MessageCore
{
	/// <summary>
	/// Summary description for the Column class.
	/// </summary>
	public sealed class Column
	{
		private string				_name;
		private System.Type			_type;

		public Column( string name, System.Type type )
		{
			_name = name;
			_type = type;
		}
		
		public string Name
		{
			get 
			{
				return _name;
			}
			set 
			{
				_name = value;
			}
		}
		
		public System.Type Type
		{
			get 
			{
				return _type;
			}
			set 
			{
				_type = value;
			}
		}

		internal void Serialize(System.IO.Stream stream)
		{				
			System.IO.BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.GetEncoding(1252));
			writer.Write((byte) Transform.Transmision(_type));
			writer.Write(_name);
		}
		
		internal void Unserialize(System.IO.Stream stream)
		{
			System.IO.BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.GetEncoding(1252));
			_type = Transform.System((DataType) reader.ReadByte());
			_name = reader.ReadString();
		}

		internal Column Copy()
		{
			// A new Column with the same name and type, so renaming the copy leaves this column
			// unchanged.
			return new Column(_name, _type );
		}
	}
}
