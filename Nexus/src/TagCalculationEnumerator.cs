/*
 * Enumerates an array of TagCalculation by keeping one index that starts before the first element;
 * MoveNext advances it and Reset puts it back.
 */
using System;
using System.Collections;

namespace Nexus
{
    /// <summary>
    /// Walks the given calculations in order; Current throws before the first MoveNext and after
    /// the end.
    /// </summary>
    public class TagCalculationEnumerator : IEnumerator
    {
        private readonly TagCalculation[] _calculations;
        private int _index;

        public TagCalculationEnumerator(TagCalculation[] calculations)
        {
            _calculations = calculations;
            _index = -1;
        }

        public object Current
        {
            get
            {
                if (_index < 0 || _index >= _calculations.Length)
                {
                    throw new InvalidOperationException("Index out of range");
                }
                return _calculations[_index];
            }
        }

        public bool MoveNext()
        {
            // Stops at the last index, so an empty array returns false on the first call, since -1
            // >= -1. With two items, successive calls give true, true, false.
            if (_index >= _calculations.Length - 1)
            {
                return false;
            }
            _index++;
            return true;
        }

        public void Reset()
        {
            _index = -1;
        }
    }
}
