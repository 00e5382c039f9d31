/*
 * Runs a TCP server. Initialize binds a TcpListener and starts a background accept loop, which
 * polls for pending connections and gives each accepted client its own background thread and a
 * TServerClientParams record in the shared Clients list. Each client thread reads chunks of up to
 * PacketSize bytes and raises OnGotMessage, then raises OnClientConnectionStop on a clean close or
 * OnClientConnectionAbort on an error, and always removes its record from Clients. SendMessageTo
 * writes raw bytes or ASCII text to one client, found either directly or by endpoint. Dispose
 * stops accepting, closes every client, then stops the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;


namespace TCPNET {
    /// <summary>
    /// Per-connection record shared by the accept loop, the client's reader thread and Dispose.
    /// ClientEP is the key SendMessageTo searches by, and this class leaves ClientID null.
    /// </summary>
    public class TServerClientParams {
        public String ClientID;
        public IPEndPoint ClientEP;
        public Thread ClientProcessThread;
        public TcpClient Client;
    }
    
    public class TTCPListener {
        #region Events
        public event Action<byte[], TServerClientParams> OnGotMessage {
            add {EventOnGotMessage += value;}
            remove {EventOnGotMessage -= value;}
        }

        public event Action<TServerClientParams> OnClientConnectionStop {
            add {EventOnClientConnectionStop += value;}
            remove {EventOnClientConnectionStop -= value;}
        }

        public event Action<TServerClientParams> OnClientConnectionAbort {
            add { EventOnClientConnectionAbort += value; }
            remove { EventOnClientConnectionAbort -= value; }
        }

        public event Action<string> OnConnectionAbort {
            add {EventOnConnectionAbort += value;}
            remove {EventOnConnectionAbort -= value;}
        }
        #endregion

        #region Filds: EventsFunction
        protected Action<byte[], TServerClientParams> EventOnGotMessage;
        protected Action<TServerClientParams> EventOnClientConnectionStop;
        protected Action<TServerClientParams> EventOnClientConnectionAbort;
        protected Action<string> EventOnConnectionAbort;
        #endregion
        #region Private Fields
        /// <summary>
        /// Guarded by locking on the list object itself. Dispose reads Count outside the lock, but
        /// it rechecks the count inside the lock before taking an entry.
        /// </summary>
        public List<TServerClientParams> Clients;

        protected Thread ThreadServerProcess;
        protected TcpListener server;
        #endregion

        /// <summary>
        /// Размер принимаемого пакета.
        /// </summary>
        public int PacketSize = 512;

        /// <summary>
        /// Разрешены ли подключения по TCP.
        /// </summary>
        protected bool AllowConnections = true;

        /// <summary>
        /// Разрешена ли работа сервера.
        /// </summary>
        protected bool ServerAllowWork = true;

        /// <summary>
        /// Возвращает RemoteEP интернет точки, которую устройство
        /// использует для колоборации с другими устройствами.
        /// </summary>
        public IPEndPoint ThisEP {get; private set;}

        /// <summary>
        /// Создаёт новый экземпляр класса TTCPListener
        /// </summary>
        public TTCPListener() {Clients = new List<TServerClientParams>();}

        /// <summary>
        /// Запускает сервер.
        /// </summary>
        /// <param name="ThisEP">Адрес для запуска сервера.</param>
        /// <returns>По завершению инициализации возвращает истину (true).</returns>
        /// <exception cref="Exception">Возникает при неудачной попытке запуска сервера.</exception>
        public bool Initialize(IPEndPoint ThisEP){
            // ThisEP is stored before Start, so it stays set even when starting fails and the
            // exception is thrown.
            this.ThisEP = ThisEP;
            server = new TcpListener(ThisEP);
            
            #region Старт сервера (server.Start())
            try {
                server.Start();
            } catch (Exception) {
                // The thrown exception names the endpoint; the exception from Start is not
                // attached to it.
                throw new Exception("Exception in " + this.GetType().ToString() + ".Initialize():\r\nОшибка запуска сервера по указанному адресу (" + ThisEP.ToString() + ")");
            }
            #endregion
            
            ThreadServerProcess = new Thread(new ThreadStart(MainServerProcess));
            ThreadServerProcess.IsBackground = true;
            ThreadServerProcess.Name = "MainServerProcess";
            ThreadServerProcess.Start();

            return true;
        }

        /// <summary>
        /// Жизненый цикл сервера. Осуществляет обработку подключений клиентов.
        /// </summary>
        protected void MainServerProcess() {
            try {
                Console.WriteLine("Waiting for a connection... ");
                
                while (ServerAllowWork) {
                    // Pending lets the loop recheck ServerAllowWork and AllowConnections between
                    // polls instead of blocking in AcceptTcpClient. With nothing pending it sleeps
                    // 50 ms, which bounds how quickly changes to those flags take effect.
                    if (AllowConnections && server.Pending()) {
                        TcpClient client = server.AcceptTcpClient();
                        IPEndPoint ClientEP = (IPEndPoint)client.Client.RemoteEndPoint;

                        Console.WriteLine(ClientEP.ToString() + " Connected!");

                        // Создание поля данных клиента.
                        TServerClientParams ClientParams = new TServerClientParams();
                        ClientParams.Client = client;
                        ClientParams.ClientEP = ClientEP;
                        ClientParams.ClientID = null;

                        //Создание потока на клиента для отслеживания входящих сообщений
                        Thread thr = new Thread(new ThreadStart(() => ServerThread_process(ClientParams)));
                        thr.IsBackground = true;
                        thr.Name = "ClientProcessor " + ClientParams.ClientEP.ToString();

                        ClientParams.ClientProcessThread = thr;

                        // The record is added before the thread starts, so the thread's finally
                        // block always finds it to remove.
                        lock (Clients) Clients.Add(ClientParams);
                        thr.Start();
                    } else {
                        Thread.Sleep(50);
                    }
                }
            } catch (SocketException e) {
                // Any failure ends the accept loop for good. OnConnectionAbort gets the message
                // only if a handler is attached, and the finally block stops the listener in every
                // case.
                Console.WriteLine("SocketException: {0}", e);

                if (EventOnConnectionAbort != null)
                    EventOnConnectionAbort(e.Message);
            } catch (IOException e) {
                if (EventOnConnectionAbort != null)
                    EventOnConnectionAbort(e.Message);
            } catch (Exception ex) {
                if (EventOnConnectionAbort != null)
                    EventOnConnectionAbort(ex.Message);
            } finally {
                server.Stop();
                Console.WriteLine("Сервер остановлен!");
            }
        }

        protected void ServerThread_process(TServerClientParams ClientData) {
            try {                
                Byte[] bytes = new byte[PacketSize];
                NetworkStream stream = ClientData.Client.GetStream();

                int i;
                // Read returns 0 when the client closes its side, which ends the loop normally.
                // One client message can arrive in several chunks or share a chunk with the next.
                while ((i = stream.Read(bytes, 0, bytes.Length)) != 0) {
                    Byte[] received = new byte[i];
                    Array.Copy(bytes, received, i);

                    if (EventOnGotMessage != null)
                        EventOnGotMessage(received, ClientData);
                }

                stream.Close();
                stream = null;
                ClientData.Client.Close();

                //Отправляет информацию об отключившимся клиенте в методы, подлючившиеся на событие
                if (EventOnClientConnectionStop != null)
                    EventOnClientConnectionStop(ClientData);
            } catch (Exception) {
                // Read errors, a socket closed by Dispose and exceptions thrown by an OnGotMessage
                // handler all land here and report the client as aborted.
                ClientData.Client?.Close();
                if (EventOnClientConnectionAbort != null)
                    EventOnClientConnectionAbort(ClientData);
            } finally {
                // Removal runs on every exit path, so Clients holds only clients whose reader
                // thread has not finished.
                lock (Clients) Clients.Remove(ClientData);
            }
        }

        /// <summary>
        /// Отправляет сообщение клиенту.
        /// </summary>
        /// <returns>Если была найдена устройство с указанным EP вернет true, иначе false.</returns>
        public bool SendMessageTo(byte[] data, IPEndPoint Target) {
            TServerClientParams Client = null;
            lock (Clients)
            foreach (var Candidate in Clients) {
                // Endpoints are compared by their text form, which holds the address and port
                // together, so a client matches only on both. The first match wins.
                if (Candidate.ClientEP.ToString() == Target.ToString()) {
                    Client = Candidate;
                    break;
                }
            }

            if (Client == null) {
                // Если не смогли найти соответствующий заданному ClientEP клиента,
                // То к сожалению завершаем процедуру пересыла данных
                return false;
            }

            // The write happens outside the lock, and exceptions from it propagate to the caller
            // rather than becoming false.
            return SendMessageTo(data, Client);
        }

        /// <summary>
        /// Отправляет сообщение клиенту.
        /// </summary>
        /// <returns>Возвращает true.</returns>
        public bool SendMessageTo(byte[] data, TServerClientParams Client) {
            // Returns true whenever Write does not throw. No framing or terminator is added; the
            // bytes go out as given.
            Client.Client.GetStream().Write(data, 0, data.Length);

            return true;
        }
        
        /// <summary>
        /// Отправляет сообщение клиенту.
        /// </summary>
        /// <returns>Возвращает true.</returns>
        public bool SendMessageTo(string data, TServerClientParams Client) {
            NetworkStream stream = Client.Client.GetStream();
            // ASCII encoding maps non-ASCII characters to '?'. Unlike TConnection.SendToServer, no
            // CRLF is appended.
            Byte[] bytes = Encoding.ASCII.GetBytes(data);

            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        /// <summary>
        /// Принудительно закрывает сервер. Желательно не использовать
        /// во избежание нарушения целостности данных или разрыва
        /// рукопожатия.
        /// </summary>
        public void Dispose() {
            // Stops new accepts first, then gives the accept loop one 50 ms poll to see the flag
            // before the list is drained.
            AllowConnections = false;
            Thread.Sleep(50);

            // Закрываем все клиентские сокеты:
            while (Clients.Count > 0) {
                TServerClientParams Client;
                // Each record is taken out under the lock and closed outside it. The reader
                // thread's own Remove then finds nothing, which List.Remove tolerates by returning
                // false.
                lock (Clients) {
                    if (Clients.Count == 0)
                        break;
                    Client = Clients[0];
                    Clients.Remove(Client);
                }

                Client.Client.Close();
                Thread.Sleep(10);
                Client.Client = null;

                Client.ClientProcessThread.Abort();
                Thread.Sleep(10);
                Client.ClientProcessThread = null;
            }

            // Clearing ServerAllowWork ends the accept loop at its next check, and its finally
            // block stops the listener. The 100 ms wait covers one 50 ms sleep before the thread
            // is aborted.
            ServerAllowWork = false;
            Thread.Sleep(100);

            ThreadServerProcess.Abort();
            Thread.Sleep(10);

            // After this the instance is not usable again, because Clients is created only in the
            // constructor and is now null.
            ThreadServerProcess = null;
            Clients = null;
            server = null;
            ThisEP = null;
        }
    }
}
