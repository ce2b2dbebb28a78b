/*
 * Builds and runs a frame-processing engine from a model. Start asks a ModelBuilder for the frame
 * arrangement, schedulers, an optional OPC reader and two database writers, registers a fixed
 * chain of execution steps on the frame executor, and then starts the runtime components.
 * SetParameters must be called before Start, because Start reads the model and passes the shutdown
 * handler to the calculation step. Stop takes the components down in a set order, logging and
 * continuing past most errors. Meanwhile, a watchdog event from the calculation step can make the
 * OPC reader reconnect.
 */
using System;
using System.Threading;
using System.Data.OleDb;
using System.Runtime.InteropServices;

namespace Nexus
{
    public class EngineDigitArc : IEngine
    {
        private FrameArrange             _frameArrange;
        private Scheduler                _scheduler;
        private InternalModbusScheduler  _internalModbusScheduler;
        private OPCReader                _reader;
        private DBWriter                 _dBWriter;
        private DBWriter _dBWriterRaw;
        private FrameExecute             _frameExecute;        
        private Model                    _model;
        private ReadyForShutDownEventHandler _readyForShutDownHandler;

        public EngineDigitArc() { }
        public void SetParameters(Model model, ReadyForShutDownEventHandler handler)
        {
            this._model = model;
            this._readyForShutDownHandler = handler;
        }

        /// <summary>
        /// LinkDemand requires the immediate caller to hold unrestricted environment permission
        /// under code access security.
        /// </summary>
        [System.Security.Permissions.EnvironmentPermission(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted = true)]
        public void Start()
        {
            ModelBuilder builder = new ModelBuilder(_model);

            this._frameArrange              = builder.BuildFrameArrange();
            this._frameExecute              = builder.BuildFrameExecute(this._frameArrange);
            this._scheduler                 = builder.BuildScheduler(this._frameArrange);
            this._internalModbusScheduler   = builder.BuildInternalModbusScheduler(this._frameArrange);
            // Without OPC the reader stays null; the watchdog handler and Stop both check for
            // that.
            if (this._model.Settings.UseOPC)
            {
                this._reader = builder.BuildOPCReader(this._frameArrange);
            }
            else
            {
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "OPC is disabled. Select Configure menu, Settings, System tab and check \"Use OPC Server\" to enable it."));
                this._reader = null;
            }
            this._dBWriter                  = builder.BuildDBWriter();
            // The shared DataUpdate instance gets the main writer's handler before the writer is
            // initialized and before any step is built.
            DataUpdate.Instance.SetDBWriterHandler(this._dBWriter.Handler);

            this._dBWriter.Initialize();

            // Steps are registered in this order: scaling, custom formulas, CT/PT scaling, SF, the
            // main calculation, cost information and raw data.
            ExecuteScale execScale = new ExecuteScale();
            execScale.Initialize(this._frameArrange.VariableArray);
            this._frameExecute.Add(execScale);

            this._frameExecute.Add(new ExecCustomCalc(Builder.BuildCustomizedCalculationsModel()));

            // This engine always adds the CT/PT and SF steps and passes false as the first SF
            // argument, with no DigitArc or PX1 check.
            this._frameExecute.Add(new ExecuteCTPTScale(this._model.Settings.SystemIsAlert));
            this._frameExecute.Add(new ExecuteSF(false, this._model.Settings.SystemIsAlert));

            ExecuteCalc calc = new ExecuteCalc(this._model.Settings,
                                               this._dBWriter.Handler,
                                               this._readyForShutDownHandler,
                                               this._model.Settings.SystemIsAlert);
            // The watchdog event is the only path here that triggers an OPC reconnect.
            calc.WatchDogStuckEvent += new EventHandler(executeCalc_WatchDogStuckEvent);

            this._frameExecute.Add(calc);
            this._frameExecute.Add(new ExecuteCostInformation(this._model.Settings.SystemIsAlert));

            // The raw writer is separate from the main writer and serves only the ExecuteRaw step.
            this._dBWriterRaw = builder.BuildDBWriterRaw(300);
            this._dBWriterRaw.Initialize();
            ExecuteRaw executeRaw = new ExecuteRaw(this._model.Settings, this._dBWriterRaw.Handler);
            executeRaw.Initialize();
            this._frameExecute.Add(executeRaw);
            
            // Components start only after every step is registered, with the scheduler first and
            // the internal Modbus scheduler last.
            this._scheduler.Start();
            this._frameExecute.Start();
            this._dBWriter.Start();
            this._dBWriterRaw.Start();
            this._internalModbusScheduler.Start();
        }

        void executeCalc_WatchDogStuckEvent(object sender, EventArgs e)
        {
            // Does nothing when OPC is disabled; otherwise it reconnects the reader and logs a
            // warning.
            if (this._reader == null) return;
            this._reader.DoReconnect();
            Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "OPC Restarted (Reason: OPC Watchdog)"));
        }

        public void Stop() {
            // Shutdown order: scheduler, queued summaries, OPC items, frame executor, both
            // writers, internal Modbus scheduler. ThreadInterruptedException is rethrown at each
            // step, which skips all remaining steps.
            try
            {
                this._scheduler.Stop();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are logged as warnings, and shutdown continues.
                Diagnostic.Send(
                    new DiagnosticMsg(MsgType.Warning,
                        "EngineProd.Stop: Error stopping scheduler.",
                        ex));
            }

            try
            {
                //Publish any queued heat summaries before shutting down
                DataUpdate.Instance.FlushSummaryFrames();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(
                    new DiagnosticMsg(MsgType.Warning,
                        "EngineProd.Stop: Error sending queued heat summaries.",
                        ex));
            }

            try
            {
                if (this._reader != null)
                {
                    // Items are removed before the reader is disposed.
                    this._reader.RemoveItems();
                    this._reader.Dispose();
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostic.Send(
                    new DiagnosticMsg(MsgType.Warning,
                        "EngineProd.Stop: Error Removing OPC items.",
                        ex));
            }

            // To avoid deadlocks, exceptions from FrameExecute.Stop() and
            // DBWriter.Stop() that are caused by a badly behaving OPC server shouldn't
            // block the shutdown of subsequent modules.
            try
            {
                this._frameExecute.Stop();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Only errors whose inner exception is a COMException are swallowed, silently. Any
                // other error leaves Stop here, and the later components are not stopped.
                if (!(ex.InnerException is COMException)) throw;
            }

            try
            {
                this._dBWriter.Stop();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (!(ex.InnerException is COMException)) throw;
            }

            try
            {
                this._dBWriterRaw.Stop();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (!(ex.InnerException is COMException)) throw;
            }

            try
            {
                this._internalModbusScheduler.Stop();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Logged only; this is the final step.
                Diagnostic.Send(new DiagnosticMsg(MsgType.Warning, "EngineProd.Stop: Error stopping internal modbus scheduler.", ex));
            }
        }   
    }
}
