using System;
using System.Globalization;

namespace Nexus;

/// <summary>
/// Rates slag foaming 0 to 100 from the three per-electrode smart factors of one frame.
/// </summary>
public class DAFoamySlag
{
    #region properties

    private Frame _frame;
    private bool _isOn1;
    private bool _isOn2;
    private bool _isOn3;
    private int _isOn1Counter;
    private int _isOn2Counter;
    private int _isOn3Counter;
    private float _accumTHD1;
    private float _accumTHD2;
    private float _accumTHD3;
    private float _avgTHD1;
    private float _avgTHD2;
    private float _avgTHD3;

    #endregion properties

    #region constructor

    public DAFoamySlag()
    {
    }

    #endregion constructor

    #region public

    /// <summary>
    /// Get the Foamy Slag in 100
    /// </summary>
    /// <param name="f"></param>
    /// <returns>float between 0 and 100</returns>
    public float getFoamySlag(Frame f)
    {
        // Counters and sums are cleared by Reset at the end of each call, so every average covers
        // only this frame.
        _frame = f;

        isOn();
        acumulateTHD();
        averageTHD();

        return getFoamySlag();
    }

    #endregion public

    #region private methods

    /// <summary>
    /// Reset values
    /// </summary>
    private void Reset()
    {
        _isOn1 = false;
        _isOn2 = false;
        _isOn3 = false;

        _isOn1Counter = 0;
        _isOn2Counter = 0;
        _isOn3Counter = 0;

        _accumTHD1 = 0;
        _accumTHD2 = 0;
        _accumTHD3 = 0;

        _avgTHD1 = 0;
        _avgTHD2 = 0;
        _avgTHD3 = 0;
    }

    /// <summary>
    /// Defines if the electrodes are on
    /// </summary>
    private void isOn()
    {
        int intRegStatus = Convert.ToInt32(_frame["RegStatus_ZeroCurrentAndEvt"], CultureInfo.InvariantCulture);

        // A set bit in RegStatus_ZeroCurrentAndEvt means zero current, so that electrode counts as
        // off; e.g. 0x5 leaves only electrode 2 on.
        _isOn1 = (intRegStatus & 0x1) <= 0;
        _isOn2 = (intRegStatus & 0x2) <= 0;
        _isOn3 = (intRegStatus & 0x4) <= 0;
    }

    /// <summary>
    /// Accumulates THD if the electrode is on
    /// </summary>
    private void acumulateTHD()
    {
        float thdFactor1 = 0;
        float thdFactor2 = 0;
        float thdFactor3 = 0;

        // Read value
        thdFactor1 = float.Parse(_frame["RegMonitor_SmartFactor1"].ToString(), CultureInfo.InvariantCulture);
        // All three factors are parsed even for electrodes that are off, so a missing or
        // non-numeric value throws regardless.
        thdFactor2 = float.Parse(_frame["RegMonitor_SmartFactor2"].ToString(), CultureInfo.InvariantCulture);
        thdFactor3 = float.Parse(_frame["RegMonitor_SmartFactor3"].ToString(), CultureInfo.InvariantCulture);

        // Acumulate if on
        if (_isOn1)
        {
            _accumTHD1 = _accumTHD1 + thdFactor1;
            _isOn1Counter++;
        }

        if (_isOn2)
        {
            _accumTHD2 = _accumTHD2 + thdFactor2;
            _isOn2Counter++;
        }

        if (_isOn3)
        {
            _accumTHD3 = _accumTHD3 + thdFactor3;
            _isOn3Counter++;
        }
    }

    /// <summary>
    /// Average the accumulated THD
    /// </summary>
    private void averageTHD()
    {
        // An electrode that is off keeps an average of 0, which still counts in the divide by 3.
        if (_isOn1Counter > 0)
        {
            _avgTHD1 = _accumTHD1 / _isOn1Counter;
        }

        if (_isOn2Counter > 0)
        {
            _avgTHD2 = _accumTHD2 / _isOn2Counter;
        }

        if (_isOn3Counter > 0)
        {
            _avgTHD3 = _accumTHD3 / _isOn3Counter;
        }
    }

    /// <summary>
    /// Returns the Foamy Slag
    /// </summary>
    /// <returns>Foamy Slag in 100</returns>
    private float getFoamySlag()
    {
        //result value = (sumOfAllTHDOnPhases/3)/100

        //Foamy Slag will be limited to the range 0 to 100.

        float result = (_avgTHD1 + _avgTHD2 + _avgTHD3) / 3 / 100;

        // E.g. factors 300, 300, 0 give (300+300+0)/3/100 = 2; exceeding 100 needs an average
        // above 30000.
        if (result > 100)
        {
            result = 100;
        }
        else if (result < 0)
        {
            result = 0;
        }

        Reset();

        return result;
    }

    #endregion private methods
}
