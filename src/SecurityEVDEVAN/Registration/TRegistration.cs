using System;
using SecurityEVDEVAN.InternetClient;
using SecurityEVDEVAN.License;

namespace SecurityEVDEVAN.Registration
{
    public class TRegistration
    {
        TInternetClient InternetClient;

        public TRegistration(TInternetClient InternetClient)
        {
            Debug.Log(DebugConstants.initTRegistration);
            this.InternetClient = InternetClient;
        }

        /// <summary>
        /// Writes the licence file for a key that TKeyWork reads and, unless offline, the server
        /// activates; otherwise the licence file is removed.
        /// </summary>
        public bool Register(TLicense license, string key)
        {
            Debug.Log(DebugConstants.initTLogicRegistration);
            TKeyWork.KeyType keyType;
            DateTime date;
            if (!TLicense.ReadKey(key, out keyType, out date)
                || (keyType != TKeyWork.KeyType.Offline && !InternetClient.Ask("activate", key)))
            {
                license.Delete();
                return false;
            }

            license.Write(key, keyType);
            return true;
        }
    }
}
