/*
 * Collects timestamped log lines in a static in-memory buffer and appends them to the file dbg.dmp
 * on demand. LogError also records integer codes in a shared list that callers read after a check.
 * Every Log* method writes the same "[time] code: value" line format, and a null argument adds an
 * empty line instead. UploadToFile is the only step that writes to disk, and it then empties both
 * the buffer and the code list. DebugConstants holds the integer codes passed to Log and LogError.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace SecurityEVDEVAN {
    class Debug {
        static StringBuilder list;
        public static bool Enabled = true;
        public static List<int> errorCodes = new List<int>();
        /// <summary>
        /// Per-instance cursor into the static errorCodes list, so each Debug instance replays the
        /// shared codes from the start.
        /// </summary>
        int n_counterr = 0;

        static Debug() {
            list = new StringBuilder("Start loging... " + DateTime.Now.ToString("G"));
        }

        /// <summary>
        /// Each call turns at most one not-yet-replayed code into a warning line, so draining three
        /// codes takes three calls. After errorCodes is cleared, the cursor can sit past the end,
        /// and nothing more is logged until the list grows beyond it.
        /// </summary>
        public void Update() {
            if (n_counterr < errorCodes.Count) {
                LogWarning("code: " + errorCodes[n_counterr]);
                n_counterr++;
            }
        }

        public static void Log(object log) {
            list.AppendLine(log != null ? $"[{DateTime.Now.ToString("G")}] code: {log.ToString()}" : "");
        }

        public static void LogError(object log) {
            // Only boxed int values are recorded as codes; strings passed here go to the text log
            // only.
            if (log is int) {
                errorCodes.Add((int)log);
            }

            list.AppendLine(log != null ? $"[{DateTime.Now.ToString("G")}] code: {log.ToString()}" : "");
        }

        public static void LogException(Exception log) {
            list.AppendLine(log != null ? $"[{DateTime.Now.ToString("G")}] code: {log.Message}" : "");
        }

        public static void LogWarning(object log) {
            list.AppendLine(log != null ? $"[{DateTime.Now.ToString("G")}] code: {log.ToString()}" : "");
        }

        public static void UploadToFile() {
            // The blank separator line is appended even when Enabled is false, and in that case
            // the buffer and the recorded codes are kept rather than cleared.
            list.AppendLine();
            if (!Enabled) {
                return;
            }
            // The append flag set to true makes each upload add to the end of dbg.dmp in the
            // working directory, creating the file if it is absent.
            using (var sw = new StreamWriter("dbg.dmp", true)) {
                sw.WriteLine(list);
                sw.Close();
            }
            list = new StringBuilder();
            errorCodes.Clear();
        }

        public static void Clear() {
            // Unlike UploadToFile, this leaves errorCodes untouched.
            list = new StringBuilder();
        }
    }

    class DebugConstants {
        internal const int initEVDEVANClient = 1;
        internal const int initTProfileData = 2;
        internal const int initTConnection = 3;
        internal const int initLogicLisence = 4;
        internal const int initTInternetClient = 5;
        internal const int initDecomposeLicense = 6;
        internal const int DECODE_T_OK = 7;
        internal const int initTRegistration = 8;
        internal const int initTLicense = 9;
        internal const int initTLogicRegistration = 10;
        internal const int Str_CountWordsNotEqual_8 = -2;
        internal const int ID1_notequal_ID2 = -3;
        internal const int DECODE_T_ciphTextIsNull = -4;
        internal const int DECODE_T_ERROR = -5;
        internal const int ENCODE_T_ERROR = -6;
        internal const int DECODE_Str_CountWords_NotEquals2 = -7;
        internal const int DECODE_ModuleOne_NotEquals_ModuleTwo = -8;
        internal const int NoConnection = -9;
        internal const int TimeOut = -10;
        internal const int OnMessageStrCountWordsNotEqual2 = -11;
        internal const int ErrorValidation = -12;
        internal const int ErrorTimeLogic = -100;
        internal const int FILE_LICENSE_NOT_EXISTS = -200;
        internal const int emptyCommand = -404;
        internal const int UncnownTypeLicense = -1000;
        internal const int UncnownComputeID = -5000;
        internal const int LicenseExpired = -300;
        internal const int LicenseExpired2 = -302;
        internal const int ServerInvalidation = -666;
        internal const int LocalValidationError = -600;
        internal const int BrokenKey = -700;
        internal const int TimelogError = -701;
    }
}
