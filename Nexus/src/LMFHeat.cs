/*
 * Holds one heat's data as plain get/set properties over private fields, with no validation,
 * events or logic, for other code to fill and read.
 */
using System;

namespace Nexus
{
    /// <summary>
    /// Every property writes straight to its backing field, so a value read back is exactly the
    /// last one set.
    /// </summary>
    public class LMFHeat
    {
        /// <summary>
        /// The empty constructor leaves every field at its type default: 0 for the ints and
        /// doubles, false for SendMessage and DateTime.MinValue for the three times.
        /// </summary>
        public LMFHeat()
        {
        }

        /// <summary>
        /// An int rather than a bool, with no range enforced, so any int is stored as given.
        /// </summary>
        private int _EndOfHeat;

        public int EndOfHeat
        {
            get { return _EndOfHeat; }
            set { _EndOfHeat = value; }
        }

        private int _LadleNumber;

        public int LadleNumber
        {
            get { return _LadleNumber; }
            set { _LadleNumber = value; }
        }

        /// <summary>
        /// Defaults to false until a caller sets it.
        /// </summary>
        private bool _SendMessage;

        public bool SendMessage
        {
            get { return _SendMessage; }
            set { _SendMessage = value; }
        }

        private int _HeatNumber;

        public int HeatNumber
        {
            get { return _HeatNumber; }
            set { _HeatNumber = value; }
        }

        /// <summary>
        /// A time that was never set reads as DateTime.MinValue, which looks the same as that value
        /// being set explicitly.
        /// </summary>
        private DateTime _TimeDetected;

        public DateTime TimeDetected
        {
            get { return _TimeDetected; }
            set { _TimeDetected = value; }
        }

        private DateTime _TimeStarted;

        public DateTime TimeStarted
        {
            get { return _TimeStarted; }
            set { _TimeStarted = value; }
        }

        private DateTime _TimeFinished;

        public DateTime TimeFinished
        {
            get { return _TimeFinished; }
            set { _TimeFinished = value; }
        }

        /// <summary>
        /// Doubles start at 0, so an unset measurement reads the same as a measured zero.
        /// </summary>
        private double _PwrOn;

        public double PwrOn
        {
            get { return _PwrOn; }
            set { _PwrOn = value; }
        }

        private double _KwhTon;

        public double KwhTon
        {
            get { return _KwhTon; }
            set { _KwhTon = value; }
        }

        /// <summary>
        /// The argon values come in pairs with SCF and Stirring suffixes, one pair per prefix:
        /// none, Lance, Manual, Staging and LadleCar. Each value is stored on its own, and no total
        /// is kept.
        /// </summary>
        private double _ArgonSCF;

        public double ArgonSCF
        {
            get { return _ArgonSCF; }
            set { _ArgonSCF = value; }
        }

        private double _ArgonStirring;

        public double ArgonStirring
        {
            get { return _ArgonStirring; }
            set { _ArgonStirring = value; }
        }

        private double _LanceArgonSCF;

        public double LanceArgonSCF
        {
            get { return _LanceArgonSCF; }
            set { _LanceArgonSCF = value; }
        }

        private double _LanceArgonStirring;

        public double LanceArgonStirring
        {
            get { return _LanceArgonStirring; }
            set { _LanceArgonStirring = value; }
        }

        private double _ManualArgonSCF;

        public double ManualArgonSCF
        {
            get { return _ManualArgonSCF; }
            set { _ManualArgonSCF = value; }
        }

        private double _ManualArgonStirring;

        public double ManualArgonStirring
        {
            get { return _ManualArgonStirring; }
            set { _ManualArgonStirring = value; }
        }

        private double _StagingArgonSCF;

        public double StagingArgonSCF
        {
            get { return _StagingArgonSCF; }
            set { _StagingArgonSCF = value; }
        }

        private double _StagingArgonStirring;

        public double StagingArgonStirring
        {
            get { return _StagingArgonStirring; }
            set { _StagingArgonStirring = value; }
        }

        private double _LadleCarArgonSCF;

        public double LadleCarArgonSCF
        {
            get { return _LadleCarArgonSCF; }
            set { _LadleCarArgonSCF = value; }
        }

        private double _LadleCarArgonStirring;

        public double LadleCarArgonStirring
        {
            get { return _LadleCarArgonStirring; }
            set { _LadleCarArgonStirring = value; }
        }
    }
}
