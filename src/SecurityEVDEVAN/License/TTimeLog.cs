using System;
using System.Globalization;
using System.IO;

namespace SecurityEVDEVAN.License
{
    /// <summary>
    /// Log of the times the licence was found valid, one round-trip ("o") time per line.
    /// </summary>
    public class TTimeLog
    {
        /// <summary>
        /// Valid only if the file exists and its times never run backwards, the clock included.
        /// </summary>
        public bool IsValid(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                DateTime last = DateTime.MinValue;
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim() == "")
                    {
                        continue;
                    }
                    DateTime time = DateTime.Parse(line.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
                    if (time < last)
                    {
                        Debug.LogError(DebugConstants.ErrorTimeLogic);
                        return false;
                    }
                    last = time;
                }
                if (last > DateTime.UtcNow)
                {
                    Debug.LogError(DebugConstants.ErrorTimeLogic);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError(DebugConstants.ErrorTimeLogic);
                return false;
            }
        }

        public void Add(string path)
        {
            File.AppendAllText(path, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) + Environment.NewLine);
        }
    }
}
