/*
 * Wraps a TcpClient as a line-oriented client. Connect copies host, port and a timeout from a
 * TProfileData, runs ConnectTCP on a background thread, and polls the shared ConnectionStatus
 * every sleepTick milliseconds until it leaves Waiting or the limit passes. After a successful
 * connect, StartReceiveFromServer starts a second background thread that reads chunks of up to
 * PacketSize bytes and raises OnGotMessage for each, or OnConnectionStop / OnConnectionAbort when
 * the stream ends or fails. SendToServer writes ASCII text terminated by CRLF, and Dispose tears
 * down the socket and both threads with bounded waits. ConnectionStatus and TCPClient are plain
 * fields shared across these threads without locks.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Debug = SecurityEVDEVAN.Debug;
using DebugConstants = SecurityEVDEVAN.DebugConstants;

namespace TCPNET {
    public class TConnection {
        /// <summary>
        /// Polling interval in milliseconds; Connect and Dispose express their limits as a count of
        /// these ticks.
        /// </summary>
        protected const int sleepTick = 10;
        public event Action<byte[]> OnGotMessage {
            add { EventOnGotMessage += value; }
            remove { EventOnGotMessage -= value; }
        }

        public event Action<string> OnConnectionStop {
            add { EventOnConnectionStop += value; }
            remove { EventOnConnectionStop -= value; }
        }

        public event Action<string> OnConnectionAbort {
            add { EventOnConnectionAbort += value; }
            remove { EventOnConnectionAbort -= value; }
        }

        /// <summary>
        /// Backing delegates for the events. ReceiveFromServer_process invokes them without a null
        /// check, so handlers must be attached before listening starts.
        /// </summary>
        protected Action<byte[]> EventOnGotMessage;
        protected Action<string> EventOnConnectionStop;
        protected Action<string> EventOnConnectionAbort;

        /// <summary>
        /// Size of the receive buffer for each Read, so one event carries at most this many bytes.
        /// Because TCP is a stream, one sent line can arrive split across several events or merged
        /// with the next.
        /// </summary>
        public int PacketSize = 512;
        protected Thread ProcessGetPockets;
        /// <summary>
        /// Running counter handed out by Count; SendToServer uses it only to fill in a negative
        /// count from the caller.
        /// </summary>
        protected int countN;

        #region Private Fields
        protected String host = "";

        protected Thread ConnectionWizard;
        protected TcpClient TCPClient;
        protected enum_ConnectionStatus ConnectionStatus;
        protected int port;

        /// <summary>
        /// Timeout measured in ticks of sleepTick, not in milliseconds; see Connect.
        /// </summary>
        protected int ConnectionTimeLimit;
        #endregion

        public TConnection() {
            Debug.Log(DebugConstants.initTConnection);
        }

        /// <summary>
        /// Increments before returning, so the first value handed out is 1.
        /// </summary>
        public int Count() {
            countN++;
            return countN;
        }

        /// <summary>
        /// Returns "ok" when the echo succeeds and otherwise the IPStatus name, which Connect logs
        /// as the reason.
        /// </summary>
        public String Ping() {
            if (host == null)
                return null;

            using Ping pingSender = new Ping();
            PingReply reply = pingSender.Send(host);

            if (reply.Status != IPStatus.Success)
                return reply.Status.ToString();

            return "ok";
        }

        /// <summary>
        /// Осуществляет подключение к серверу.
        /// </summary>
        /// <param name="ProfileData">Профиль подключения</param>
        /// <param name="ConnectionStatusNew">Статус для обеспечения последовательности действий</param>
        /// <returns>Возвращает состояние подключения true = подключение прошло успешно; false = неудачное подключение;</returns>
        public bool Connect(TProfileData ProfileData, ref enum_ConnectionStatus ConnectionStatusNew) {
            bool connected = false;

            host = ProfileData.server;
            port = ProfileData.port;
            // Converts milliseconds to poll ticks: a limit of 3000 gives 300 ticks of 10 ms, about
            // three seconds of waiting plus thread scheduling.
            ConnectionTimeLimit = ProfileData.ConnectionTimeLimit / sleepTick;
            // The caller's status decides the path below: only Waiting starts a new connection
            // attempt.
            ConnectionStatus = ConnectionStatusNew;

            int t = 0;

            //Проверка на пустоту
            if (String.IsNullOrEmpty(ProfileData.server)) {
                Debug.LogWarning("ProfileData.server == null");
                return false;
            }

            // Setting ignorePingTest skips the ICMP check, which lets hosts that drop echo
            // requests but accept TCP still connect.
            if (!ProfileData.ignorePingTest) {
                String ping = Ping();

                if (ping != "ok") {
                    Console.Write("TELNEBEX.TConnection.Connect(): Сервер не доступен!\r\n" + "Ошибка: " + ping);
                    Debug.LogWarning("TELNEBEX.TConnection.Connect(): Сервер не доступен! Ошибка: " + ping);
                    return false;
                }
            }

            //Подключение TCP
            if (ConnectionStatus == enum_ConnectionStatus.Waiting) {
                ConnectionWizard = new Thread(new ThreadStart(ConnectTCP));
                ConnectionWizard.IsBackground = true;
                ConnectionWizard.Name = "ConnectionWizard TCP";
                ConnectionWizard.Start();

                // ConnectTCP changes ConnectionStatus from the other thread to Connected or Error.
                // This loop ends on that change or after ConnectionTimeLimit ticks.
                do {
                    Thread.Sleep(sleepTick);
                    t++;
                } while (ConnectionStatus == enum_ConnectionStatus.Waiting && t < ConnectionTimeLimit);

                // Reaching the limit only means the loop ran out of ticks. The status is still
                // checked afterwards, so a connection that completed on the final tick is still
                // reported as connected.
                if (t >= ConnectionTimeLimit) {
                    // Принудительно отключаем TCP если для подключения был указан превышающий интервал
                    if (ConnectionWizard.IsAlive) {
                        TCPClient.Close();
                        ConnectionWizard.Abort();

                        // Waits with no upper bound until the worker thread has ended.
                        do
                            Thread.Sleep(sleepTick);
                        while (ConnectionWizard.IsAlive);
                    }

                    Console.WriteLine("TELNEBEX.TConnection.Connect(): Превышен интервал ожидания для TCP подключения");
                    Debug.LogWarning("TELNEBEX.TConnection.Connect(): Превышен интервал ожидания для TCP подключения");
                }

                t = 0;
            } else {
                Console.WriteLine("TELNEBEX.TConnection.Connect(): TCP соединение уже выполнено");
                Debug.LogWarning("TELNEBEX.TConnection.Connect(): TCP соединение уже выполнено");
            }

            if (ConnectionStatus == enum_ConnectionStatus.Connected)
                connected = true;
            else
                connected = false;

            // Writes the final state back through the ref parameter so the caller's copy matches:
            // Connected, Error, or Waiting if the worker never changed it.
            ConnectionStatusNew = ConnectionStatus;

            return connected; 
        }

        /// <summary>
        /// Runs on the ConnectionWizard thread and acts only while the status is Waiting. If
        /// TcpClient.Connect returns without reporting Connected, the status stays Waiting, so
        /// Connect keeps polling until its limit.
        /// </summary>
        public void ConnectTCP() {
            if (ConnectionStatus == enum_ConnectionStatus.Waiting) {
                try {
                    TCPClient = new TcpClient();
                    TCPClient.Connect(host, port);

                    if (TCPClient.Connected) {
                        ConnectionStatus = enum_ConnectionStatus.Connected;
                    } else {
                        Console.WriteLine("Exception in TELNEBEX.TConnection.ConnectTCP():\r\nTCP Not Connected");
                        Debug.LogWarning("Exception in TELNEBEX.TConnection.ConnectTCP(): TCP Not Connected");
                    }
                } catch (Exception e) {
                    // Reads the client's state after a failure to decide whether to log; these
                    // reads can themselves throw once the socket is unusable, hence the inner try.
                    int tcpAvailable = 0;
                    bool tcpConnected = false;

                    try {
                        tcpAvailable = TCPClient.Available;
                        tcpConnected = TCPClient.Connected;
                    } catch (Exception e2) {
                        Debug.LogException(e2);
                    }

                    // The messages are written only when the client still reports data or a
                    // connection. In every case the client is closed and the status set to Error,
                    // which ends Connect's wait early.
                    if ((tcpAvailable > 0) | tcpConnected) {
                        Console.WriteLine("Exception in TELNEBEX.TConnection.ConnectTCP():\r\nTCP Error while Connecting\r\n" + e.ToString());
                        Debug.LogWarning("Exception in TELNEBEX.TConnection.ConnectTCP(): TCP Error while Connecting");
                        Debug.LogException(e);
                    }

                    TCPClient.Close();
                    ConnectionStatus = enum_ConnectionStatus.Error;
                }
            } else {
                Console.WriteLine("Exception in TELNEBEX.TConnection.ConnectTCP()");
                Debug.LogWarning("Exception in TELNEBEX.TConnection.ConnectTCP()");
            }
        }

        /// <summary>
        /// Отправляет команду command серверу и возвращает результат
        /// </summary>
        public bool SendToServer(ref int count, String command) {
            // A negative count is replaced with the next Count value; count is not otherwise used
            // when sending.
            if (count < 0)
                count = Count();

            // An empty command sends nothing and records DebugConstants.emptyCommand in
            // Debug.errorCodes, because LogError stores int arguments as codes.
            if (command != "") { //Сама команда
                if (TCPClient.Connected) {
                    try {
                        // CRLF terminates each command, and Encoding.ASCII turns any non-ASCII
                        // character into '?', so commands are expected to be plain ASCII.
                        command = command + "\r\n";
                        Byte[] data = Encoding.ASCII.GetBytes(command);
                        TCPClient.GetStream().Write(data, 0, data.Length);
                    } catch (Exception e) {
                        Console.WriteLine("Exception in TELNEBEX.TConnection.SendToServer()\r\n" + Convert.ToString(e));
                        Debug.LogError("Exception in TELNEBEX.TConnection.SendToServer()");

                        Debug.LogException(e);
                        return false;
                    }
                } else {
                    //Чтобы не слать эту сообщеньку при дисконнекте, если, например, приходит предложение обновиться
                    if (ConnectionStatus != enum_ConnectionStatus.Logout) {
                        Console.WriteLine("Exception in TELNEBEX.TConnection.SendToServer():\r\nНевозможно отправить команду без подключения");
                        // These LogError calls pass strings, so they add text to the log only and
                        // no entry to errorCodes.
                        Debug.LogError("Exception in TELNEBEX.TConnection.SendToServer(): Невозможно отправить команду без подключения");
                    }
                    return false;
                }

                return true;
            } else { //Если команда отсутствует
                Debug.LogError(DebugConstants.emptyCommand);
                return false;
            }
        }

        // Функция прослушивания TCP
        public bool StartReceiveFromServer() {
            bool okey = false;

            // Listening is allowed only after Connect has set the status to Connected. The reader
            // runs as a background thread, so it does not keep the process alive.
            if (ConnectionStatus == enum_ConnectionStatus.Connected) {
                ProcessGetPockets = new Thread(new ThreadStart(ReceiveFromServer_process));
                ProcessGetPockets.IsBackground = true;
                ProcessGetPockets.Name = "ProcessGetPockets (receiveFromServer)";
                ProcessGetPockets.Start();

                okey = true;
            } else {
                Console.WriteLine("Exception in TELNEBEX.TConnection.ServerListening():\r\nНеподходящее состояние подключения для запуска прослушивания сервера");
                Debug.Log("Exception in TELNEBEX.TConnection.ServerListening(): Неподходящее состояние подключения для запуска прослушивания сервера");
            }

            return okey;
        }

        private void ReceiveFromServer_process() {
            try {
                while (true) {
                    byte[] reply;
                    Int32 bytes = -1;
                    int bufferSize;
                    bufferSize = PacketSize;
                    reply = new Byte[bufferSize];
                    // Read blocks until data arrives, returns 0 when the peer closes the stream,
                    // and throws IOException on socket errors.
                    bytes = TCPClient.GetStream().Read(reply, 0, bufferSize);

                    if (bytes > 0) {
                        byte[] received = new byte[bytes];
                        // Copies only the filled part, so handlers get an array whose length
                        // equals the number of bytes read.
                        Array.Copy(reply, received, bytes);

                        EventOnGotMessage(received);
                    } else {
                        // A closed stream outside Logout leaves the loop and reaches the
                        // SocketException below, which turns it into OnConnectionStop. During
                        // Logout the thread ends silently.
                        if (ConnectionStatus != enum_ConnectionStatus.Logout)
                            break;
                        return;
                    }
                }

                throw new System.Net.Sockets.SocketException();
            } catch (System.Net.Sockets.SocketException e) {
                EventOnConnectionStop(e.Message);
            } catch (Exception e) {
                // Этот Fix типа для того, чтобы не хранить ошибку при приостановке...
                if (ProcessGetPockets.ThreadState == (ThreadState.AbortRequested | ThreadState.Background))
                    return;

                // Any other failure, including an IOException from Read once the socket is closed,
                // raises OnConnectionAbort with the exception message and marks the status Error.
                EventOnConnectionAbort(e.Message);

                string message = e.Message;
                switch (message) {
                    case "Поток находился в процессе прерывания.":
                        // Если мы ловим это исключение - то нужно завершить поток, штатно
                        break;

                    case "Не удается прочитать данные из транспортного соединения: Удаленный хост принудительно разорвал существующее подключение.":
                    break;

                    case "Не удается прочитать данные из транспортного соединения: Программа на вашем хост-компьютере разорвала установленное подключение.":
                    break;
                }

                ConnectionStatus = enum_ConnectionStatus.Error;
            }
        }

        /// <summary>
        /// Returns true when the socket and both worker threads have ended within their waits, each
        /// capped at 500 ticks, about five seconds. Every field is nulled afterwards, so the
        /// instance needs Connect again before reuse.
        /// </summary>
        public bool Dispose() {
            bool good = false;
            int t;

            // Exceptions are swallowed here because the reader thread may never have been created.
            try { ProcessGetPockets.Abort(); } catch (Exception) { }

            try {
                //Закрываем TCP, выполняем инициализацию потока ПРИЕМА, ПОЧИЩАЕМ все приемно-передающие буфера и закрываем соединение
                TCPClient.Close();

                t = 0;
                do {
                    Thread.Sleep(sleepTick);
                    t++;
                } while (TCPClient.Connected & t < 500);
                if (t >= 500)
                    Console.WriteLine("Exception in TELNEBEX.TConnection.Dispose():\r\nПревышено время ожидания завершения\r\nподключения TCPClient");

                good = !TCPClient.Connected;
            } catch (Exception e) {
                // A NullReferenceException means there was no client to close, which counts as
                // success.
                if (e is NullReferenceException)
                    good = true;
            } finally {
                TCPClient = null;
            }

            if (!good)
                Console.WriteLine("Exception in TELNEBEX.TConnection.Dispose():\r\nОшибка завершения потока TCP");

            try {
                t = 0;
                do {
                    Thread.Sleep(sleepTick);
                    t++;
                } while (ProcessGetPockets.IsAlive & t < 500);
                if (t >= 500)
                    Console.WriteLine("Exception in TELNEBEX.TConnection.Dispose():\r\nПревышено время ожидания завершения потока ProcessGetPockets");

                if (good)
                    if (ProcessGetPockets.IsAlive)
                        good = false;
            } catch (Exception) {
                // Any failure here, such as the reader thread never having been started, is
                // treated as success.
                good = true;
            } finally {
                ProcessGetPockets = null;
            }

            if (!good)
                Console.WriteLine("Exception in TELNEBEX.TConnection.Dispose():\r\nОшибка завершения ProcessGetPockets");

            try {
                // ConnectionWizard is null when Connect never started a TCP attempt; the resulting
                // exception is swallowed and good is left unchanged.
                if (ConnectionWizard.IsAlive) {
                    ConnectionWizard.Abort();

                    t = 0;
                    do {
                        Thread.Sleep(sleepTick);
                        t++;
                    } while (ConnectionWizard.IsAlive & t < 500);
                    if (t >= 500)
                        Console.WriteLine("Exception in TELNEBEX.TConnection.Dispose():\r\nПревышено время ожидания завершения потока ConnectionWizard!");
                    
                    if (good)
                        if (ConnectionWizard.IsAlive)
                            good = false;
                }
            } catch (Exception) {
            } finally {
                ConnectionWizard = null;
            }
            
            Console.WriteLine("Info from TELNEBEX.TConnection.Dispose():\r\nПодключение успешно завершено!");
            return good;
        }
    }

    /// <summary>
    /// Connection settings read by TConnection.Connect. ConnectionTimeLimit is in milliseconds and
    /// is divided by sleepTick there.
    /// </summary>
    public class TProfileData {
        public String error;
        public String server;
        public int port;
        public int ConnectionTimeLimit;

        //Не выполняется Ping, используется для ускорения подключения, но увеличивает ошибки подключения
        public bool ignorePingTest;
    }
}
