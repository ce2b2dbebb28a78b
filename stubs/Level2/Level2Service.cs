// Stand-in for the local Level-2 web service RMDS_L2_WS.asmx that ExecuteCalc calls (Add_Heat at
// each end of heat, Process_Pending_Heats every Level2IntervalTimer minutes), written for this
// project. It records each call as a line of a file: the time received, the method, and for Add_Heat
// the heat number, start and end; Process_Pending_Heats takes the heats added since its last call.

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Stubs
{
    public class Level2Service : SoapListener
    {
        private readonly string _file;
        private readonly List<string> _pending = new List<string>();

        public Level2Service(string file)
        {
            _file = file;
        }

        protected override string Answer(string method, XmlElement call)
        {
            switch (method)
            {
                case "Add_Heat":
                    string heat = Arg(call, "heatNumber");
                    DateTime start = XmlConvert.ToDateTime(Arg(call, "start"), XmlDateTimeSerializationMode.Local);
                    DateTime end = XmlConvert.ToDateTime(Arg(call, "end"), XmlDateTimeSerializationMode.Local);
                    _pending.Add(heat);
                    Record("Add_Heat\t" + heat + "\t" + start.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + end.ToString("yyyy-MM-dd HH:mm:ss"));
                    return null;
                case "Process_Pending_Heats":
                    Record("Process_Pending_Heats\t" + string.Join(",", _pending));
                    _pending.Clear();
                    return null;
                default:
                    throw new ArgumentException("Unknown method " + method);
            }
        }

        private void Record(string line)
        {
            File.AppendAllText(_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + line + Environment.NewLine);
        }
    }
}
