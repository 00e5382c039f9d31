/*
 * Decides whether the stored licence may be used. IsValid reads license.dat and checks, in order:
 * the key through TKeyWork, the type word against the key's own type, the key date against network
 * time or the local clock, the 30-day demo window, the time log and, for online licences, the
 * server. Only after all of these pass does it append to the time log and set TypeLicense.
 * TRegistration uses ReadKey, Write and Delete.
 */
using System;
using System.IO;
using StandartHelperLibrary.FileHelper;
using StandartHelperLibrary.NetProtocols.UDPSocket;
using SecurityEVDEVAN.InternetClient;
using SecurityEVDEVAN.Registration;

namespace SecurityEVDEVAN.License
{
    /// <summary>
    /// Names are compared with TKeyWork.KeyType names as text, so they must match them letter for
    /// letter.
    /// </summary>
    public enum ETypeLicense
    {
        None,
        Online,
        Offline,
        Demo
    }

    /// <summary>
    /// The licence file license.dat under TFile.GetLicensePath() holds "key type"; the time log
    /// DBT.dat lies beside it.
    /// </summary>
    public class TLicense
    {
        const int DemoDays = 30;
        TInternetClient InternetClient;
        TTimeLog TimeLog = new TTimeLog();

        /// <summary>
        /// Reset to None at the start of each IsValid and set only when every check passes.
        /// </summary>
        public ETypeLicense TypeLicense { get; private set; }

        string FileName
        {
            get { return Path.Combine(TFile.GetLicensePath(), "license.dat"); }
        }

        string TimeLogName
        {
            get { return Path.Combine(TFile.GetLicensePath(), "DBT.dat"); }
        }

        public TLicense(TInternetClient InternetClient)
        {
            Debug.Log(DebugConstants.initTLicense);
            this.InternetClient = InternetClient;
        }

        public bool IsValid()
        {
            Debug.Log(DebugConstants.initLogicLisence);
            TypeLicense = ETypeLicense.None;
            if (!File.Exists(FileName))
            {
                Debug.LogError(DebugConstants.FILE_LICENSE_NOT_EXISTS);
                return false;
            }

            Debug.Log(DebugConstants.initDecomposeLicense);
            // Splitting on any whitespace and dropping empty entries tolerates a trailing newline:
            // "K1 Online\n" gives ["K1", "Online"].
            string[] words = File.ReadAllText(FileName).Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2)
            {
                Debug.LogError(DebugConstants.DECODE_Str_CountWords_NotEquals2);
                return false;
            }

            TKeyWork.KeyType keyType;
            DateTime date;
            if (!ReadKey(words[0], out keyType, out date))
            {
                return false;
            }
            // Matches names only and is case-sensitive, so "online" or a number such as "1" is
            // refused.
            if (!Enum.IsDefined(typeof(ETypeLicense), words[1]))
            {
                Debug.LogError(DebugConstants.UncnownTypeLicense);
                return false;
            }
            ETypeLicense type = (ETypeLicense)Enum.Parse(typeof(ETypeLicense), words[1]);
            if (type.ToString() != keyType.ToString())
            {
                Debug.LogError(DebugConstants.LocalValidationError);
                return false;
            }

            // Falls back to the local clock when no network time is obtained.
            DateTime now = TNTP.GetNetworkTime() ?? DateTime.Now;
            // A key dated later than the current time is refused.
            if (now < date)
            {
                Debug.LogError(DebugConstants.LicenseExpired2);
                return false;
            }
            // A demo key dated 1 March passes through 31 March and is refused after that.
            if (type == ETypeLicense.Demo && now > date.AddDays(DemoDays))
            {
                Debug.LogError(DebugConstants.LicenseExpired);
                return false;
            }
            // The time log must already exist; Write creates it when a key is registered.
            if (!TimeLog.IsValid(TimeLogName))
            {
                Debug.LogError(DebugConstants.TimelogError);
                return false;
            }
            // The server is asked only after all local checks pass.
            if (type == ETypeLicense.Online && !InternetClient.Ask("check", words[0]))
            {
                return false;
            }

            // Every successful check adds a time, which the next check requires to run forward.
            TimeLog.Add(TimeLogName);
            TypeLicense = type;
            return true;
        }

        /// <summary>
        /// TKeyWork.ReadKey that logs BrokenKey when it rejects the key or throws on it.
        /// </summary>
        internal static bool ReadKey(string key, out TKeyWork.KeyType keyType, out DateTime date)
        {
            bool ok;
            // The out values are assigned before the try because ReadKey may throw before setting
            // them.
            keyType = TKeyWork.KeyType.Offline;
            date = new DateTime();
            try
            {
                ok = new TKeyWork().ReadKey(key, out keyType, out date);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ok = false;
            }
            if (!ok)
            {
                Debug.LogError(DebugConstants.BrokenKey);
            }
            return ok;
        }

        internal void Write(string key, TKeyWork.KeyType keyType)
        {
            // Writes "key Type" in the form IsValid reads back; IsValid later accepts it only if
            // the type name is also an ETypeLicense name.
            File.WriteAllText(FileName, key + " " + keyType);
            TimeLog.Add(TimeLogName);
        }

        internal void Delete()
        {
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }
        }
    }
}
