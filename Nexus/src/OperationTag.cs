#region Using Directives

using System;

#endregion

namespace Nexus
{
	/// <summary>
	/// Container of an input, an output, the operation between them and a type.
	/// </summary>
    public class OperationTag
    {
        /// <summary>
        /// All fields are set only in the constructor and exposed through getters alone, so a tag
        /// never changes after creation.
        /// </summary>
        private String _input;
        private String _output;
        private OType _operation;
        private String _type;

        /// <summary>
        /// Constructor that sets up the input, output, operation and type.
        /// </summary>
        /// <param name="input">Input name</param>
        /// <param name="output">Output name</param>
        /// <param name="operation">Operation to apply</param>
        /// <param name="type">Type name</param>
        public OperationTag(String input, String output, OType operation, String type)
        {
            // Arguments are stored as given, with no null or empty checks.
            _input = input;
            _output = output;
            _operation = operation;
            _type = type;
        }

        public String Input
        {
            get { return _input; }
        }

        public String Output
        {
            get { return _output; }
        }

        public OType Operation
        {
            get { return _operation; }
        }

        public String Type
        {
            get { return _type; }
        }
    }
}
