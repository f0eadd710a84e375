using Crestron.SimplSharp;
using System;
using System.Text.RegularExpressions;

namespace SOLNOTEC.License {

    /// <summary>
    /// Provides the current control system version.
    /// </summary>
    public static class SOLNOTECHomeVersion {
		/// <summary>
		/// Provides debug messages.
		/// </summary>
		public static Action<string> onConsole = null;
		/// <summary>
		/// Provides exceptions.
		/// </summary>
		public static Action<string, Exception> onException = null;

		private static readonly object lockObject = new object();
		private static int major = 0;
		private static int minor = 0;
		private static int attempts = 0;
		private static int lastAttempt = 0;
		private static string versionText = string.Empty;
		/// <summary>
		/// Provides the current control system version.
		/// </summary>
		/// <returns>major.minor.revision version, otherwise an empty string.</returns>
		public static string version() {
			onConsole?.Invoke(SOLNOTECStrings.Get(-1322921885));
			lock (lockObject) {
                readVersion();
					return versionText;
			}
		}
		/// <summary>
		/// Indicates that the control system is at least the given version.
		/// </summary>
		/// <param name="major">Major version number.</param>
		/// <param name="minor">Minor version number.</param>
		/// <param name="unknown">Supplied return value if the version is unknown.</param>
		/// <returns>True if the version has been determined to be at least the given version, False if the version is known to NOT be the given version, or the supplied value if the version is unknown.</returns>
		public static bool atLeast(int major, int minor, bool unknown = false) {
            onConsole?.Invoke(string.Format(SOLNOTECStrings.Get(-1322921982), major, minor));
			lock (lockObject) {
				readVersion();
				// When the version is unknown, the caller's default is returned.
				if (versionText == string.Empty) {
					return unknown;
				}

				// Compares major, then minor; e.g. 2.8 is at least 2.5, but not at least 3.0.
				return (SOLNOTECHomeVersion.major > major) || ((SOLNOTECHomeVersion.major == major) && (SOLNOTECHomeVersion.minor >= minor));
			}
		}
        /// <summary>
        /// Once the version is read it is cached for good. After three failed tries, a new try is
        /// made at most once every 60 seconds.
        /// </summary>
        private static void readVersion() {
			if (versionText != string.Empty) {
				return;
			}

			if ((attempts >= 3) && ((Environment.TickCount - lastAttempt) < 60000)) {
				return;
			}

			++attempts;
			lastAttempt = Environment.TickCount;
            onConsole?.Invoke(string.Format(SOLNOTECStrings.Get(-1322921927), attempts));
			try {
				string response = string.Empty;
				bool success = CrestronConsole.SendControlSystemCommand(SOLNOTECStrings.Get(-1322919983), ref response);
                var m = matchVersion(response);
                onConsole?.Invoke(string.Format(SOLNOTECStrings.Get(-1322919954), success, m.Success));
				if (m.Success == false) {
					return;
				}

                // A group that does not parse leaves its number at 0.
                int.TryParse(m.Groups[2].Value, out major);
				int.TryParse(m.Groups[3].Value, out minor);
				// Set last, so versionText stays empty unless the match succeeded.
				versionText = m.Groups[1].Value;
            } catch (Exception exception) {
                onException?.Invoke(SOLNOTECStrings.Get(-1322920035), exception);
			}
		}
        private static Match matchVersion(string input) {
            onConsole?.Invoke(SOLNOTECStrings.Get(-1322920007));
            Match m = Match.Empty;
			// The first pattern that matches is used.
			foreach (var pattern in new string[]{SOLNOTECStrings.Get(-1322920122), SOLNOTECStrings.Get(-1322920111)}) {
                m = Regex.Match(input ?? string.Empty, Regex.Escape(pattern) + SOLNOTECStrings.Get(-1322920066));
				if (m.Success == true) {
					break;
				}
			}

            return m;
        }
    }
}
