using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Nexus
{
    /// driver model class
    [Serializable]
    public class DriverModel : IEnumerable, ISerializable
    {
        /// <summary>
        /// Stored as uint but serialized as ushort, so values above 65535 do not survive a round
        /// trip.
        /// </summary>
        private uint _reference; //note: unsigned
        private uint _scanRate;
        private ArrayList _tags = new ArrayList();

        /// Initializes a new instance of the <see cref="DriverModel"/> class.
        public DriverModel()
        {
        }

        /// Initializes a new instance of the <see cref="DriverModel"/> class.
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="info" /> is <see langword="null" />.</exception>
        protected DriverModel(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            _tags = (ArrayList) info.GetValue("tags", typeof (ArrayList));
            // Reads a ushort, matching how GetObjectData writes it.
            _reference = (ushort) info.GetValue("reference", typeof (ushort));
            try
            {
                Editable = (bool)info.GetValue("editable", typeof(bool));
            }
            catch(SerializationException e)
            {
                // Older serialized data has no "editable" member; it defaults to false. The check
                // relies on the exception message text.
                if (e.Message.IndexOf("Member 'editable' was not found.", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    Editable = false;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// GetObjectData is needed for the IObjectRef interface
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="info" /> is <see langword="null" />.</exception>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Scan rate is not serialized, so it comes back as 0 after deserialization.
            info.AddValue("tags", _tags, typeof (ArrayList));
            info.AddValue("reference", _reference, typeof (ushort));
            info.AddValue("editable", Editable);
        }

        /// Adds a tag.
        /// <param name="tag">The tag.</param>
        public void AddTag(TagMetaData tag)
        {
            this._tags.Add(tag);
        }

        /// Clears the tags.
        public void ClearTags()
        {
            this._tags.Clear();
        }

        /// <summary>
        /// Removes the tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public void RemoveTag(TagMetaData tag)
        {
            var index = 0;
            foreach (TagMetaData t in this._tags)
            {
                // Matches by name only; the first tag with that name is removed.
                if (t.Name.Equals(tag.Name))
                {
                    break;
                }
                index++;
            }
            // With no match, index equals Count and RemoveAt throws ArgumentOutOfRangeException.
            this._tags.RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>The reference.</value>
        [CLSCompliant(false)]
        public uint Reference
        {
            get { return this._reference; }
            set { this._reference = value; }
        }
        /// <summary>
        /// Gets or sets the scan rate.
        /// </summary>
        /// <value>The scan rate.</value>
        public uint ScanRate
        {
            get { return this._scanRate; }
            set { this._scanRate = value; }
        }

        /// <summary>
        /// size
        /// </summary>
        public int InBinarySize
        {
            [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
            get
            {
                var size = 0;
                foreach (var var in this._tags)
                {
                    if (((TagMetaData)var).ReadCount != null)
                    {
                        for (var i = 0; i < ((TagMetaData)var).ReadCount; i++)
                        {
                            // Each of ReadCount elements adds the marshalled size of the type;
                            // e.g. ReadCount 3 of System.UInt16 adds 6 bytes. An unknown type name
                            // makes Type.GetType return null and this throws.
                            size += Marshal.SizeOf(Type.GetType(((TagMetaData)var).Type));
                        }
                    }
                    else
                    {
                        size += Marshal.SizeOf(Type.GetType(((TagMetaData)var).Type));
                    }
                }
                return size;
            }
        }

        /// <summary>
        /// Gets or sets the editable.
        /// </summary>
        /// <value>The editable.</value>
        public bool Editable { get; set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return this._tags.Count; }
        }

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // The enumerator shares the live list; changes during enumeration are not detected.
            return new DriverModelEnumerator(this._tags);
        }

        /// a driver model's enumerator class
        private class DriverModelEnumerator : IEnumerator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DriverModelEnumerator"/> class.
            /// </summary>
            /// <param name="tags">The tags.</param>
            public DriverModelEnumerator(ArrayList tags)
            {
                this._index = -1;
                this._tags = tags;
            }

            /// Gets the current element in the collection.
            /// <returns>
            /// The current element in the collection.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">The enumerator is positioned before the first element of the collection or after the last element.</exception>
            public object Current
            {
                get
                {
                    if (_index >= _tags.Count || _index < 0)
                    {
                        throw new InvalidOperationException("Index out of range");
                    }
                    return _tags[_index];
                }
            }

            /// Advances the enumerator to the next element of the collection.
            /// <returns>
            /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created. </exception>
            public bool MoveNext()
            {
                // Stops after the last element; when the list is empty, the start index -1 already
                // equals Count - 1.
                if (_index == _tags.Count - 1 || _index < -1)
                {
                    return false;
                }
                _index++;
                return true;
            }

            /// Sets the enumerator to its initial position, which is before the first element in the collection.
            /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created. </exception>
            public void Reset()
            {
                _index = -1;
            }

            /// the tags
            private ArrayList _tags;
            
            /// the index
            private int _index;
        }

        #endregion
    }
}
