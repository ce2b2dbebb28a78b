// Stand-in for the OPC DA automation wrapper and the OPC server behind it, written for this project.
// The servers, their item trees and the item values come from one XML file named by the
// environment variable OPC_STUB_FILE (or the appSetting "OpcStubFile"):
//   <OpcServers><Server ProgID="Sim.Server.1" Name="Simulation Server">
//     <Branch Name="Furnace"><Item Name="Temp" Value="1550.5" Type="R4"/></Branch>
//   </Server></OpcServers>
// Type is a VarEnum name without "VT_" (R4, R8, BOOL, I2, I4, BSTR; BSTR when missing).
// The file is read again whenever its last-write time changes.

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace OPC
{
    /// <summary>
    /// A server, branch or item of the file; never changed once read, so threads can share it.
    /// </summary>
    internal class StubNode
    {
        public string Name;
        public string ProgID;
        public string Value;
        public VarEnum Type;
        public List<StubNode> Branches = new List<StubNode>();
        public List<StubNode> Items = new List<StubNode>();

        public StubNode Branch(string name)
        {
            return Branches.Find(b => b.Name == name);
        }

        public StubNode Item(string name)
        {
            return Items.Find(i => i.Name == name);
        }
    }

    internal static class StubFile
    {
        private static readonly object _lock = new object();
        private static string _path;
        private static DateTime _stamp;
        private static List<StubNode> _servers;

        /// <summary>
        /// The servers of the file, read again when the file's last-write time has changed.
        /// A file that cannot be read (e.g. while it is being rewritten) keeps the last servers read.
        /// </summary>
        public static List<StubNode> Servers()
        {
            lock (_lock)
            {
                string path = Environment.GetEnvironmentVariable("OPC_STUB_FILE");
                if (string.IsNullOrEmpty(path))
                {
                    path = ConfigurationManager.AppSettings["OpcStubFile"];
                }
                if (string.IsNullOrEmpty(path))
                {
                    throw new COMException("No OPC servers: OPC_STUB_FILE is not set", HRESULTS.REGDB_E_CLASSNOTREG);
                }
                DateTime stamp = File.GetLastWriteTimeUtc(path);
                if (path != _path || stamp != _stamp)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        List<StubNode> servers = new List<StubNode>();
                        foreach (XmlElement s in doc.DocumentElement.SelectNodes("Server"))
                        {
                            StubNode server = new StubNode { Name = s.GetAttribute("Name"), ProgID = s.GetAttribute("ProgID") };
                            Fill(server, s);
                            servers.Add(server);
                        }
                        _servers = servers;
                        _path = path;
                        _stamp = stamp;
                    }
                    catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is ArgumentException)
                    {
                        if (path != _path)
                        {
                            throw new COMException("Cannot read the OPC server file " + path + ": " + e.Message, HRESULTS.E_FAIL);
                        }
                    }
                }
                return _servers;
            }
        }

        public static StubNode FindServer(string progId)
        {
            return Servers().Find(s => string.Equals(s.ProgID, progId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The item with the dotted ID (branch names, then the item name), or null.
        /// </summary>
        public static StubNode FindItem(StubNode server, string itemId)
        {
            string[] parts = itemId.Split('.');
            StubNode node = server;
            for (int i = 0; i < parts.Length - 1 && node != null; i++)
            {
                node = node.Branch(parts[i]);
            }
            return node == null ? null : node.Item(parts[parts.Length - 1]);
        }

        /// <summary>
        /// Only the local machine is served.
        /// </summary>
        public static void CheckComputer(string computerName)
        {
            if (!string.IsNullOrEmpty(computerName) && computerName != "localhost" && computerName != "127.0.0.1"
                && !string.Equals(computerName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("The RPC server is unavailable: " + computerName, HRESULTS.RPC_S_SERVER_UNAVAILABLE);
            }
        }

        public static bool IsSupported(VarEnum type)
        {
            return type == VarEnum.VT_EMPTY || type == VarEnum.VT_R4 || type == VarEnum.VT_R8 || type == VarEnum.VT_BOOL
                || type == VarEnum.VT_I2 || type == VarEnum.VT_I4 || type == VarEnum.VT_BSTR;
        }

        /// <summary>
        /// The item's value as its declared type, then as the requested type (VT_EMPTY keeps the declared one).
        /// </summary>
        public static object Read(StubNode item, VarEnum requested)
        {
            object value = ConvertTo(item.Value, item.Type);
            return requested == VarEnum.VT_EMPTY ? value : ConvertTo(value, requested);
        }

        private static object ConvertTo(object value, VarEnum type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case VarEnum.VT_R4: return Convert.ToSingle(value, inv);
                case VarEnum.VT_R8: return Convert.ToDouble(value, inv);
                case VarEnum.VT_I2: return Convert.ToInt16(value, inv);
                case VarEnum.VT_I4: return Convert.ToInt32(value, inv);
                case VarEnum.VT_BOOL:
                    string s = value as string;
                    return s != null ? s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)
                                     : Convert.ToBoolean(value, inv);
                default: return Convert.ToString(value, inv);
            }
        }

        private static void Fill(StubNode node, XmlElement element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.Name == "Branch")
                {
                    StubNode branch = new StubNode { Name = ((XmlElement)child).GetAttribute("Name") };
                    Fill(branch, (XmlElement)child);
                    node.Branches.Add(branch);
                }
                else if (child.Name == "Item")
                {
                    XmlElement e = (XmlElement)child;
                    string type = e.GetAttribute("Type");
                    node.Items.Add(new StubNode
                    {
                        Name = e.GetAttribute("Name"),
                        Value = e.GetAttribute("Value"),
                        Type = (VarEnum)Enum.Parse(typeof(VarEnum), "VT_" + (type.Length == 0 ? "BSTR" : type), true)
                    });
                }
            }
        }
    }
}
