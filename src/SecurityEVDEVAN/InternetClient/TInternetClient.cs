using System;
using System.Threading;
using TELNEBEX;
using XMLSystem.Settings;

namespace SecurityEVDEVAN.InternetClient
{
    /// <summary>
    /// Puts a key to the licence server: sends the line "command key" and takes the answer "key ok"
    /// as consent; anything else is a refusal.
    /// </summary>
    public class TInternetClient
    {
        /// <summary>
        /// Milliseconds that WaitOne waits for the reply.
        /// </summary>
        const int TimeLimit = 5000;
        public string Host;
        public int Port;

        public TInternetClient()
        {
            Debug.Log(DebugConstants.initTInternetClient);
            Host = XMLSettings.GetValueWithAdd("LICENSESERVER", "host", "127.0.0.1");
            Port = XMLSettings.GetValueWithAdd("LICENSESERVER", "port", 8005);
        }

        /// <summary>
        /// Asks the server; command is "activate" (registration) or "check" (licence in use).
        /// </summary>
        public bool Ask(string command, string key)
        {
            string reply = null;
            // Signalled by the OnMessage handler once reply is stored, so Ask can block until an
            // answer arrives.
            ManualResetEvent got = new ManualResetEvent(false);
            TKMSClient client = new TKMSClient(Host, Port);
            client.OnMessage += message =>
            {
                reply = message;
                got.Set();
            };
            try
            {
                // The finally block disconnects on every path, including these early returns.
                if (!client.Connect())
                {
                    Debug.LogError(DebugConstants.NoConnection);
                    return false;
                }
                client.SendMessage(command + " " + key);
                if (!got.WaitOne(TimeLimit))
                {
                    Debug.LogError(DebugConstants.TimeOut);
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError(DebugConstants.NoConnection);
                return false;
            }
            finally
            {
                client.Disconnect();
            }

            // Splits on single spaces: "K1 ok" gives ["K1", "ok"], while a doubled or trailing
            // space gives more than two words and a refusal.
            string[] words = reply.Split(' ');
            if (words.Length != 2)
            {
                Debug.LogError(DebugConstants.OnMessageStrCountWordsNotEqual2);
                return false;
            }
            // The server must echo the very key that was sent.
            if (words[0] != key)
            {
                Debug.LogError(DebugConstants.ID1_notequal_ID2);
                return false;
            }
            if (words[1] != "ok")
            {
                Debug.LogError(DebugConstants.ServerInvalidation);
                return false;
            }
            return true;
        }
    }
}
