using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Nexus
{
    /// Class to handle diagnostic messages.
    public class Diagnostic
    {
        /// Initializes a new instance of the <see cref="Diagnostic"/> class.
        private Diagnostic()
        {
            // Maps a key to the label whose text ChangeNqValue updates.
            _nqValues = new Dictionary<string, Label>();
        }

        /// <summary>
        /// Registers a nq label.
        /// </summary>
        /// <param name="key">The nqKey value.</param>
        /// <param name="lbl">The msg.</param>
        public static void RegisterLabel(string key, Label lbl)
        {
            // The first label registered for a key wins; later registrations with the same key are
            // ignored.
            if (!Instance._nqValues.ContainsKey(key))
            {
                Instance._nqValues.Add(key, lbl);
            }
        }

        /// <summary>
        /// Changes the nq value.
        /// </summary>
        /// <param name="nqKey">The nq key.</param>
        /// <param name="value">The value.</param>
        public static void ChangeNqValue(string nqKey, string value)
        {
            Label lbl;
            if (Instance._nqValues.ContainsKey(nqKey))
            {
                lbl = Instance._nqValues[nqKey];
                // Labels may be updated from worker threads, so the write is marshalled to the
                // label's UI thread when needed.
                if (lbl.InvokeRequired)
                {
                    // Invoke blocks the caller until the UI thread has applied the text.
                    lbl.Invoke(new MethodInvoker(() => { lbl.Text = value; }));
                }
                else
                {
                    lbl.Text = value;
                }
            }
        }

        /// <summary>
        /// Controls the specified list box control.
        /// </summary>
        /// <param name="listBoxControl">The list box control.</param>
        public static void Control(ListBox listBoxControl)
        {
            Instance._control = listBoxControl;
        }

        /// <summary>
        /// Inserts the data.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private static void InsertData(DiagnosticMsg msg)
        {
            if (Instance._control != null)
            {
                Instance._control.BeginUpdate();
                Instance._control.Items.Add(msg);
                // Keeps the list at most 499 entries by dropping the oldest once 500 is reached.
                if (Instance._control.Items.Count >= MaxItemsInList)
                {
                    // we removing the last, so we need to set back the scroll
                    var index = Instance._control.TopIndex;
                    Instance._control.Items.RemoveAt(0);
                    // Removing the top item shifts every row up by one, so TopIndex is decremented
                    // to keep the same rows in view.
                    Instance._control.TopIndex = index - 1;
                }

                if (SharedSettings.Instance.AutoScroll)
                {
                    // Selecting the last item scrolls it into view; clearing the selection
                    // afterwards leaves nothing highlighted.
                    Instance._control.SelectedIndex = Instance._control.Items.Count - 1;
                    Instance._control.SelectedIndex = -1;
                }

                Instance._control.EndUpdate();
            }
        }

        /// Controls the scroll down.
        public static void ControlScrollDown()
        {
            // Throws if no list box has been set through Control.
            Instance._control.BeginUpdate();
            Instance._control.SelectedIndex = Instance._control.Items.Count - 1;
            Instance._control.SelectedIndex = -1;
            Instance._control.EndUpdate();
        }

        /// <summary>
        /// Sends the specified MSG.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="msg" /> is <see langword="null" />.</exception>
        public static void Send(DiagnosticMsg msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }

            // The trace line is written before the UI step, so it is logged even when no list box
            // is set.
            Trace.WriteLine(string.Format("{0:u} {1}: {2}", DateTime.UtcNow, msg.Type, msg));
            try
            {
                // InsertData runs on the list box's UI thread; with no control set this throws,
                // and the catch below also skips PublicDiagnostic.Send.
                Instance._control.Invoke(new ConsoleEventHandler(InsertData), new object[] { msg });
                PublicDiagnostic.Send(msg);
            }
            catch (ThreadInterruptedException)
            {
                // Thread interruption is rethrown so it is not swallowed by the catch-all below.
                throw;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles a console event.
        /// </summary>
        /// <param name="e">The message.</param>
        private delegate void ConsoleEventHandler(DiagnosticMsg e);

        /// the instance
        private static readonly Diagnostic Instance = new Diagnostic();

        /// the control
        private ListBox _control;

        /// a collection of labels for quick nexus service
        private readonly Dictionary<string, Label> _nqValues;

        /// the maximum items in list
        private const int MaxItemsInList = 500;
    }
}
