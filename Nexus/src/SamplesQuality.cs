/*
 * Keeps a single shared tally of expected and acquired sample counts, current and lost MWh, and
 * the last sample time. Callers reach it through Instance, bump the counters one call at a time,
 * and use Reset to return all fields to their starting values.
 */
using System;

namespace Nexus
{
    public class SamplesQuality
    {
        private static SamplesQuality _instance;

        long _samplesExpected;
        long _samplesAdquired;
        
        double _mwhCurrent;
        double _mwhLost;

        DateTime _lastSamplesDateTime;

        #region Properties

        /// <summary>
        /// The object is created on the first read of Instance, and every later read returns that
        /// same object.
        /// </summary>
        public static SamplesQuality Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SamplesQuality();
                }
                return _instance;
            }
        }

        public DateTime LastSamplesDateTime
        {
            get { return _lastSamplesDateTime; }
            set { _lastSamplesDateTime = value; }
        }

        public long SamplesExpected
        {
            get { return _samplesExpected; }
            set { _samplesExpected = value; }
        }

        public long SamplesAdquired
        {
            get { return _samplesAdquired; }
            set { _samplesAdquired = value; }
        }

        public double Current_MWH
        {
            get { return _mwhCurrent; }
            set { _mwhCurrent = value; }
        }

        public double MWH_Lost
        {
            get { return _mwhLost; }
            set { _mwhLost = value; }
        }

        #endregion

        /// <summary>
        /// Being private, this constructor leaves Instance as the only way to get an object, and it
        /// sets the same values that Reset restores.
        /// </summary>
        private SamplesQuality()
        {
            _samplesAdquired = 0;
            _samplesExpected = 0;
            _mwhCurrent = 0.0;
            _mwhLost = 0.0;
            _lastSamplesDateTime = DateTime.MinValue;
        }

        public void Reset()
        {
            _mwhCurrent = 0.0;
            _mwhLost = 0.0;
            _samplesExpected = 0;
            _samplesAdquired = 0;
            _lastSamplesDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Each call adds exactly one; nothing here ties this count to the acquired count.
        /// </summary>
        public void AddSampleExpected()
        {
            _samplesExpected += 1;
        }

        public void AddSampesAdquired()
        {
            _samplesAdquired += 1;
        }
    }
}
