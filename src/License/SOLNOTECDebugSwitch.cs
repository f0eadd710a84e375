/*
 * Works out console debug state as the OR of four sources: atStart, a file flag named after the
 * assembly, a shared file flag and the optional alsoOn delegate. refreshState() recomputes this
 * whenever a flag or the polled alsoOn value changes; it prints the change, starts the logger when
 * debug turns on, and then calls onChanged. alsoOn must be assigned before Start(), which sets up
 * the flags and polling. Since atStart is part of the OR, a switch created with it set stays on.
 */
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Reflection;

namespace SOLNOTEC.License {

	/// <summary>
	/// Enables console debugging.
	/// </summary>
	public class SOLNOTECDebugSwitch : IDisposable {
		/// <summary>
		/// Guards the compare and set of the state in refreshState().
		/// </summary>
		private readonly object lockObject = new object();

		/// <summary>
		/// Receives the debug state.
		/// </summary>
		public Action<bool> onChanged = null;
		/// <summary>
		/// Receives all exceptions.
		/// </summary>
		public Action<string, Exception> onException = null;
		/// <summary>
		/// Receives messages intended for the programmer.
		/// </summary>
		public Action<string> onConsole = null;
		/// <summary>
		/// If delegate returns true, debugging is ON.
		/// </summary>
		public Func<bool> alsoOn = null;

		private bool isOnState;
		/// <summary>
		/// Current debug state.
		/// </summary>
		/// <returns>True if ON, False if OFF.</returns>
		public bool isOn => isOnState;
		private void setIsOn(bool value) {
			isOnState = value;
		}
        private Assembly assembly;
        private string module;
        private bool atStart;
        /// <summary>
        /// With atStart set, logging begins here, before Start().
        /// </summary>
        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart) {
            this.assembly = assembly;
            this.module = module;
            this.atStart = atStart;
            setIsOn(atStart);
            if (isOn) {
                startLogging();
            }
        }
		/// <summary>
		/// Passes a message to the logger.
		/// </summary>
		/// <param name="message">Message to log.</param>
		public void Log(string message) {
			Logger.Log(message);
        }
        private SOLNOTECLogger logger = new SOLNOTECLogger();
        public SOLNOTECLogger Logger => logger;
        private void setLogger(SOLNOTECLogger value) {
            logger = value;
        }
        private string version = SOLNOTECStrings.Get(-1322921608);
        public string driverVersion => version;
        private void setDriverVersion(string value) {
            version = value;
        }
        private SOLNOTECFileFlag nameFlag;
        private SOLNOTECFileFlag sharedFlag;
        private SOLNOTECPolling polling;
        private bool alsoOnState;
        private bool disposed;
        /// <summary>
        /// Stops the file flag, polling, and logging.
        /// </summary>
        public void Dispose() {
            onConsole?.Invoke(SOLNOTECStrings.Get(-1322921616));
            disposed = true;
            polling?.Dispose();
            nameFlag?.Dispose();
            sharedFlag?.Dispose();
            Logger?.Stop();
        }
		/// <summary>
		/// Starts the file flag, polling, and logging.
		/// </summary>
		public void Start() {
            string name = assembly.GetName().Name;
            setDriverVersion(SOLNOTECLicenseFiles.driverVersion(assembly));
			// An empty version falls back to the default text.
			if (driverVersion == string.Empty) { 
            setDriverVersion(SOLNOTECStrings.Get(-1322921608));
			}

            onConsole?.Invoke(SOLNOTECStrings.Get(-1322921697) + name);
			if (atStart) {
				CrestronConsole.PrintLine(module + SOLNOTECStrings.Get(-1322925353) + driverVersion + SOLNOTECStrings.Get(-1322921761));
			}
            // Setting either flag turns debug on.
            nameFlag = new SOLNOTECFileFlag(SOLNOTECStrings.Get(-1322921757), name);
            sharedFlag = new SOLNOTECFileFlag(SOLNOTECStrings.Get(-1322921757), SOLNOTECStrings.Get(-1322921829));
			foreach (SOLNOTECFileFlag flag in new SOLNOTECFileFlag[]{nameFlag, sharedFlag}) {
                flag.onException = flagException;
                flag.onChanged = flagChanged;
				flag.Start();
			}

            // Without alsoOn, no polling is set up.
            if (alsoOn == null) {
				return;
			}

			polling = new SOLNOTECPolling();
			polling.lowPriority = false;
            polling.onException = pollingException;
            polling.onTimedout = pollAlsoOn;
            polling.Start(30);
            // Called once here so the first alsoOn value does not wait for the first poll.
            pollAlsoOn();
		}
        private void pollAlsoOn() {
			if (disposed) {
				return;
			}

			bool value = false;

			try {
				// A throwing delegate counts as false.
				value = alsoOn?.Invoke() ?? false;
			} catch (Exception exception) {
                onException?.Invoke(SOLNOTECStrings.Get(-1322921835), exception);
			}

			// Only a change in the value triggers a refresh.
			if (value == alsoOnState) {
				return;
			}

			alsoOnState = value;

            refreshState();
        }
        private void refreshState() {
            onConsole?.Invoke(SOLNOTECStrings.Get(-1322921805));
			if (disposed) {
				return;
			}

            bool onoff;
			lock (lockObject) {
				// Any source being on keeps debug on; an unchanged result returns without
				// printing.
				onoff = atStart || alsoOnState || (nameFlag?.isSet ?? false) || (sharedFlag?.isSet ?? false);
				if (onoff == isOn) {
					return;
				}

				CrestronConsole.PrintLine(module + SOLNOTECStrings.Get(-1322925353) + driverVersion + SOLNOTECStrings.Get(-1322921903) + (onoff ? SOLNOTECStrings.Get(-1322925548) : SOLNOTECStrings.Get(-1322925542)));
				setIsOn(onoff);
				// Logging is started on turning on but not stopped on turning off; only Dispose()
				// stops it.
				if (onoff) {
					startLogging();
				}
			}

			// Called outside the lock.
			onChanged?.Invoke(onoff);
		}
        private void startLogging() {
            Logger.Start();
			// An existing displayMessage handler is kept.
			if (Logger.displayMessage == null) {
                Logger.displayMessage = printMessage;
			}
		}
        private void flagException(string where, Exception exception) {
            onException?.Invoke(where, exception);
		}
        private void flagChanged(bool isSet) {
            refreshState();
		}
        private void pollingException(string where, Exception exception) {
            onException?.Invoke(where, exception);
		}
        private void printMessage(string message) {
            CrestronConsole.PrintLine(module + SOLNOTECStrings.Get(-1322925353) + message);
        }
    }
}
