/*
 * Holds one row of named values. Add registers each name once, appending a null slot to the value
 * list and keeping parallel lists of names, input types and output types, while a Hashtable maps
 * each name to its slot. The string indexer looks a name up in that table and then reads or writes
 * the slot, so a name has to be registered before it is used. The frame also carries two
 * timestamps and can be shallow-cloned. It can be rendered as a name:value string or as a two-line
 * CSV stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Nexus
{
    [Serializable]
    public class Frame : ICloneable
    {
        private ArrayList _typeInputArray;
        /// <summary>
        /// Maps each name to the boxed int slot returned by _valueArray.Add, which is also its
        /// position in _nameArray and in both type lists; an unknown name reads back as null.
        /// </summary>
        private Hashtable _nameHash;
        private DateTime _dateTime;
        private DateTime _utcDateTime;
        private ArrayList _valueArray;
        private ArrayList _typeOutputArray;
        private ArrayList _nameArray;

        #region Constructor

        public Frame()
        {
            // 初始化内部结构
            _valueArray = new ArrayList();
            _dateTime = DateTime.UtcNow;
            _utcDateTime = DateTime.UtcNow;
            _typeInputArray = new ArrayList();
            _typeOutputArray = new ArrayList();
            _nameHash = new Hashtable();
            _nameArray = new ArrayList();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each copied collection is a new container, so registering names or assigning slots on
        /// the copy leaves this frame untouched, while the stored value objects stay shared.
        /// </summary>
        public object Clone()
        {
            // 这个方法不是深度拷贝，特别是Value数组，其中有一部分值是obj的反射，
            // 这会导致多线程问题。如需这个方法添加在Client的Arrange类中clone过程。
            return new Frame
            {
                _nameHash = (Hashtable)_nameHash.Clone(),
                _valueArray = (ArrayList) _valueArray.Clone(),

                _dateTime = _dateTime,
                _utcDateTime = _utcDateTime,
                _typeInputArray = (ArrayList) _typeInputArray.Clone(),
                _typeOutputArray = (ArrayList) _typeOutputArray.Clone(),
                _nameArray = (ArrayList) _nameArray.Clone()
            };
        }

        public void Add(System.Collections.IEnumerable enumerator)
        {
            if (enumerator == null)
            {
                throw new ArgumentNullException("enumerator");
            }

            // Only an object whose exact runtime type is Nexus.TagMetaData takes the first branch;
            // anything else is cast to OperationTag, which throws InvalidCastException if it is
            // not one, and Type.GetType yields null for a type name it cannot resolve.
            foreach (object modelMeta in enumerator)
            {
                string modelName;
                Type type, outType;
                if (modelMeta.GetType() == Type.GetType("Nexus.TagMetaData"))
                {
                    TagMetaData tagTagMetaData = (TagMetaData) modelMeta;
                    modelName = tagTagMetaData.Name;
                    type = Type.GetType(tagTagMetaData.Type);
                    outType = Type.GetType(tagTagMetaData.OutType);
                }
                else
                {
                    OperationTag operationTag = (OperationTag) modelMeta;
                    modelName = operationTag.Output;
                    type = Type.GetType(operationTag.Type);
                    // An OperationTag is keyed by its Output name and uses the same Type string
                    // for both its input and output type.
                    outType = Type.GetType(operationTag.Type);
                }

                // A repeated name is skipped: adding A, B, A gives A slot 0 and B slot 1, and each
                // list ends with two entries.
                if (!_nameHash.ContainsKey(modelName))
                {
                    _nameArray.Add(modelName);
                    // ArrayList.Add returns the new element's index, so the null placeholder's
                    // position becomes the hashed slot, and all four lists grow in step.
                    _nameHash.Add(modelName, _valueArray.Add(null));
                    _typeInputArray.Add(type);
                    _typeOutputArray.Add(outType);
                }
            }
        }
    
        public DateTime DateTime
        {
            get => _dateTime;

            set => _dateTime = value;
        }

        public DateTime UtcDateTime
        {
            get => _utcDateTime;

            set => _utcDateTime = value;
        }

        // Hashtable中以字符串的形式键 返回对应的int值
        private object HashIndex(string name)
        {
            return _nameHash[name];
        }

        /// <summary>
        /// Gets or sets the value of the underlying ArrayList which is
        /// stored by tag variable name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The value of the parameter.</returns>
        public object this[string name]
        {
            get
            {
                object index = HashIndex(name);
                // The int check turns the Hashtable's null for an unknown name into an
                // ArgumentException that names the element.
                if (index != null && index.GetType() == typeof(int))
                {
                    return _valueArray[(int) index];
                }
                else
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                        "The frame does not contain a '{0}' element during a read.", name));
                }
            }

            set
            {
                object index = HashIndex(name);
                if (index != null && index.GetType() == typeof(int))
                {
                    _valueArray[(int) index] = value;
                }
                else
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                        "The frame does not contain a '{0}' element during a write.", name));
                }
            }
        }

        public ArrayList NameArray => _nameArray;
        public ArrayList ValueArray
        {
            get => _valueArray;

            // Replacing the list keeps the name table, so the new list must hold at least one item
            // per registered name or indexed access fails.
            set => _valueArray = value;
        }

        public int Index(string name)
        {
            // Unlike the indexer, an unknown name here makes the unboxing cast of null throw
            // NullReferenceException.
            return (int) HashIndex(name);
        }

        public IEnumerator GetEnumerator()
        {
            return new FrameEnumerator(_nameArray, _typeInputArray, _typeOutputArray);
        }

        public Type GetInputType(string name)
        {
            return (Type) _typeInputArray[(int) HashIndex(name)  ];
        }

        #endregion
        #region Overrides
    
        public override string ToString()
        {
            var outputString = new StringBuilder();
            // Pairs come out in Hashtable order, which need not match the order in which names
            // were added.
            IDictionaryEnumerator nameHashEnumerator = _nameHash.GetEnumerator();
            while (nameHashEnumerator.MoveNext())
            {
                outputString.Append((string) nameHashEnumerator.Key);
                outputString.Append(":");
                object value = _valueArray[(int) nameHashEnumerator.Value];
                if (value != null)
                {
                    // Floats print with at most two decimals in invariant culture, so 3.14159f
                    // becomes 3.14 and 2f becomes 2; other values use their own ToString().
                    if (value is float)
                    {
                        outputString.Append(((float) value).ToString("0.##", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        outputString.Append(value.ToString());
                    }
                }
                else
                {
                    outputString.Append("null");
                }

                outputString.Append(",");
            }

            // Drops the comma left after the last pair; an empty frame gives an empty string.
            if (outputString.Length > 0)
            {
                outputString.Remove(outputString.Length - 1, 1);
            }
            return outputString.ToString();
        }

        /// <summary>
        /// Converts the contents of current frame into CSV format string.
        /// </summary>
        /// <returns>A memory stream containing CSV formatted string.</returns>
        public MemoryStream ToCSV()
        {
            // Works on a copy of the thread's culture, so only the decimal separator changes.
            // Values below are written with item.ToString(), which reads the thread culture, so
            // forcing "." keeps 1.5 from being written as 1,5 and split across two CSV fields.
            string currentCulture = Thread.CurrentThread.CurrentCulture.Name;
            CultureInfo frmNullculture = new CultureInfo(currentCulture);
            bool isNumberCultureChange = false;
            if (frmNullculture.NumberFormat.NumberDecimalSeparator != ".")
            {
                frmNullculture.NumberFormat.NumberDecimalSeparator = ".";//make sure converting is right.
                System.Threading.Thread.CurrentThread.CurrentCulture = frmNullculture;
                isNumberCultureChange = true;
            }
            // The first line holds the names in registration order and the second holds the values
            // in slot order, so column i of both lines refers to the same name; fields are not
            // quoted, and a null value becomes an empty field.
            var csvStream = new MemoryStream();
            // Add names.
            string names = string.Join(",", _nameArray.ToArray().Select(name => string.Format("{0}", name)));
            names += "\r\n";
            byte[] data = System.Text.Encoding.UTF8.GetBytes(names);
            csvStream.Write(data, 0, data.Length);
            List<string> Data = new List<string>();
            foreach (var item in _valueArray)
            {
                Data.Add(item==null?"": item.ToString());
            }
            string values = string.Join(",",Data);
            data = System.Text.Encoding.UTF8.GetBytes(values + "\r\n");
            csvStream.Write(data, 0, data.Length);

            if (isNumberCultureChange)
            {
                // The culture is restored only when the separator was changed.
                frmNullculture = new CultureInfo(currentCulture);
                System.Threading.Thread.CurrentThread.CurrentCulture = frmNullculture;
            }
            // The stream is left positioned after the last write, so a reader has to seek back to
            // the start first.
            return csvStream;
        }
        #endregion
    }
}
