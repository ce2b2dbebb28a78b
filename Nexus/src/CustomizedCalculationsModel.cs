/*
 * Loads tag calculations from a text file whose path comes from an app setting, and lets callers
 * count and enumerate them. Loading runs on the first call to Count or GetEnumerator, or when
 * LoadTags is called directly. Each failure sends a warning diagnostic and leaves the list empty
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace Nexus;

public class CustomizedCalculationsModel : IEnumerable
{
    // name of the app setting in the app.config|service.exe.config file that
    // points to the file describing the customized calculations
    private const string APPSETTING_KEY = "FileCustomCalculations";

    private TagCalculation[] _tagCalculation;

    public void LoadTags()
    {
        string fileName = string.Empty;

        // Starting from an empty array means every early return or failure leaves Count at 0.
        // Because the array is no longer null, Count and GetEnumerator do not call LoadTags again.
        _tagCalculation = new TagCalculation[0];

        try
        {
            fileName = ConfigurationSettings.AppSettings[APPSETTING_KEY];
        }
        catch (Exception ex)
        {
            // read failed; turn off customized calculation support for this session by
            // dumping the diagnostic information and leaving _tagCalculation array
            // zero-length
            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Turning off Custom Calculations support. (AppSettings could not be read)", ex));
        }

        if (fileName == null)
        {
            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "Turning off Custom Calculations support. (Missing FileCustomCalculations key in appsettings)", null));

            return;
        }

        // path starts as the configured name so the failure message can name a file even if
        // NexusConfigFile throws before EffectivePath is known.
        string path = fileName;

        ArrayList l = new();

        try
        {
            NexusConfigFile fileConfigFile = new(fileName);

            path = fileConfigFile.EffectivePath;

            using StreamReader sr = new(path);

            // Blank lines and lines starting with '#' are skipped; each other line must be "tag=formula".
            while (sr.ReadLine() is { } line)
            {
                if (line.StartsWith("#") || string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // The limit of 2 keeps later '=' signs inside the formula, so "T1=a=b" gives tag
                // "T1" and formula "a=b". A line with no '=' gives one token and stops the load.
                string[] tokens = line.Split(new char[] { '=' }, 2);

                if (tokens.GetLength(0) != 2)
                {
                    throw new IOException(string.Format(CultureInfo.InvariantCulture, "CustomizedCalculations: Unrecognized format in line: {0}", line));
                }

                string tagName = tokens[0];
                string equationSrc = tokens[1];

                TagCalculation t = new(tagName, equationSrc);
                l.Add(t);
            }

            // The array is replaced only after the whole file parses. One bad line therefore
            // discards all earlier lines and leaves the empty array.
            _tagCalculation = (TagCalculation[])l.ToArray(typeof(TagCalculation));
        }
        catch (Exception ex)
        {
            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, string.Format(CultureInfo.InvariantCulture, "CustomizedCalculations: The file {0} could not be read. {1}", path, ex.Message), ex));
        }
    }

    public int Count
    {
        get
        {
            if (_tagCalculation == null)
            {
                LoadTags();
            }

            return _tagCalculation.GetLength(0);
        }
    }

    public IEnumerator GetEnumerator()
    {
        if (_tagCalculation == null)
        {
            LoadTags();
        }

        return new TagCalculationEnumerator(_tagCalculation);
    }
}
