using System;
using System.Collections.Generic;

namespace Nexus
{
    /// <summary>
    /// Describes one variable of a frame: its name, description, input and output types, scale,
    /// read transformation, categories and register count.
    /// </summary>
    [Serializable]
    public class TagMetaData : ICloneable
    {
        private readonly string _outType;

        /// <param name="outType">Output type; null or empty means the same as type.</param>
        /// <param name="scale">Scale factor; null means 1.</param>
        public TagMetaData(string name, string description, string type, string outType, float? scale,
            Transformation transform = Transformation.None, List<string> categories = null, byte? readCount = null)
        {
            Name = name;
            Description = description;
            Type = type;
            _outType = outType;
            Scale = scale ?? 1f;
            Transform = transform;
            Categories = categories;
            ReadCount = readCount;
        }

        public string Name { get; }

        public string Description { get; }

        public string Type { get; }

        public string OutType
        {
            get { return string.IsNullOrEmpty(_outType) ? Type : _outType; }
        }

        public float Scale { get; set; }

        public Transformation Transform { get; set; }

        public List<string> Categories { get; }

        /// <summary>
        /// Number of registers to read for the tag; null means one.
        /// </summary>
        public byte? ReadCount { get; }

        /// <summary>
        /// Returns a copy with its own categories list.
        /// </summary>
        public object Clone()
        {
            return new TagMetaData(Name, Description, Type, _outType, Scale, Transform,
                Categories == null ? null : new List<string>(Categories), ReadCount);
        }
    }
}
