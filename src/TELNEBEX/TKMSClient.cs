using System;
using System.Net.Sockets;
using System.Text;
using Debug = SecurityEVDEVAN.Debug;
using DebugConstants = SecurityEVDEVAN.DebugConstants;

namespace TELNEBEX {
    /// <summary>
    /// Thin wrapper over TConnection with a fixed 3000 ms connect limit and no ping. Received text
    /// has its CRLF removed before OnMessage.
    /// </summary>
    public class TKMSClient {
        public event LogicClient OnMessage {
            add {
                LogicMessage += value;
            }
            remove {
                LogicMessage -= value;
            }
        }

        #region Private Fields
        TCPNET.TConnection TCPConnection;
        TCPNET.enum_ConnectionStatus ConnectionStatus;

        LogicClient LogicMessage;
        TCPNET.TProfileData profile;
        #endregion
        
        #region Public Fields
        public bool IsConnect { get; private set; }
        #endregion

        public TKMSClient(String IpAdress, int Port) {
            Debug.Log(DebugConstants.initEVDEVANClient);

            TCPConnection = new TCPNET.TConnection();

            Debug.Log(DebugConstants.initTProfileData);

            // 3000 ms becomes 300 polls of 10 ms in TConnection.Connect. Because the ping is
            // skipped, failures show up only from the TCP connect itself.
            profile = new TCPNET.TProfileData() {
                ConnectionTimeLimit = 3000,

                ignorePingTest = true,
                port = Port,
                server = IpAdress
            };
            
            IsConnect = false;

            TCPConnection.OnGotMessage += MessageProcess;
            TCPConnection.OnConnectionAbort += ConnectionAbort;
            TCPConnection.OnConnectionStop += ConnectionStop;
        }

        /// <summary>
        /// Пытается соединиться с сервером, без обработки протокола.
        /// </summary>
        /// <returns>Если соединение прошло успешно вернёт true, если нет - false.</returns>
        public bool Connect() {
            // Reset to Waiting on every call, because TConnection.Connect starts an attempt only
            // from that status.
            ConnectionStatus = TCPNET.enum_ConnectionStatus.Waiting;

            IsConnect = TCPConnection.Connect(profile, ref ConnectionStatus);
            // A successful connect whose receiver fails to start still reports false.
            if (IsConnect)
                IsConnect = TCPConnection.StartReceiveFromServer();

            return IsConnect;
        }
        
        /// <summary>
        /// Отключается от сервера без выполнения протокола.
        /// </summary>
        public void Disconnect() {
            ConnectionStatus = TCPNET.enum_ConnectionStatus.NULL;

            TCPConnection.Dispose();  
        }

        /// <summary>
        /// Отправляет сообщение на сервер без обработки поступившей информации.
        /// </summary>
        /// <param name="Message">Сообщение, которое нужно отправить. Складывается из параметров без пробелов, они же разделяются пробелом.</param>
        public void SendMessage(String Message) {
            // 0 is not negative, so the connection counter is not advanced.
            int count = 0;

            TCPConnection.SendToServer(ref count, Message);
        }

        //--------------------- Imperative Methods ---------------------

        /// <summary>
        /// Обработка входяшего сообщения.
        /// </summary>
        protected void MessageProcess(byte[] data) {
            // Each read chunk is decoded on its own. CRLF is removed anywhere in it, so several
            // lines arriving together are joined into one string.
            string message = Encoding.ASCII.GetString(data);
            message = message.Replace("\r\n", "");

            // Invoked without a null check, so an OnMessage handler must be attached before
            // Connect.
            LogicMessage(message);
        }

        /// <summary>
        /// Обработка принудительного разрыва соединения c сервером.
        /// </summary>
        protected void ConnectionAbort(string error){
            Debug.LogWarning(error);
            // Cleared on both abort and stop; only Connect sets it again.
            IsConnect = false;
        }

        /// <summary>
        /// Обработка прерывания соединения c сервером.
        /// </summary>
        protected void ConnectionStop(String error) {
            Debug.LogWarning(error);
            IsConnect = false;
        }
    }
}
