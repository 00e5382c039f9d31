/*
 * Runs a background UDP receive thread and hands the received text to the main thread. The thread
 * puts each datagram in a concurrent queue and records the sender's address as the tablet address.
 * Update empties the queue and raises OnDataRecieved for each message. Send uses that recorded
 * address, so nothing goes out before a first datagram has arrived. The socket, the thread, the
 * running flag and the address are static and shared by every instance.
 */
using UnityEngine;
using System.Threading;
using System;
using System.Net.Sockets;
using System.Text;
using System.Net;
using System.Collections.Concurrent;
using UnityEngine.Events;

public class UDPConnection : MonoBehaviour
{
    #region private members 	

    /// <summary>
    /// Listens on localPort and sends to remotePort on the tablet.
    /// </summary>
    private static int localPort = 35353;
    private static int remotePort = 35354;

    // prefs
    private static bool isRunning = true;
    private static UdpClient receivingUdpClient = null;
    private static Thread tRec;
    private static readonly ConcurrentQueue<string> dataReciever = new ConcurrentQueue<string>();
    static string tabletIP = "";

    public bool IsDontDestroyOnLoad = false;
    public static UDPConnection Instance { get; private set; }

    [System.Serializable]
    public class DataRecieverEvent : UnityEvent<string> { }
    public DataRecieverEvent OnDataRecieved;

    #endregion

    private void Awake()
    {
        // In persistent mode only the first instance starts the thread and survives scene loads,
        // and later copies destroy themselves. Otherwise each Awake starts a new receiver thread.
        if (IsDontDestroyOnLoad)
        {
            // создание соединения в потоке
            if (tRec == null)
            {
                tRec = new Thread(Receiver);
                tRec.Start();
                DontDestroyOnLoad(gameObject);
                Instance = this;
            }
            else
                Destroy(gameObject);
        }
        else
        {
            tRec = new Thread(Receiver);
            tRec.Start();
            Instance = this;
        }
    }

    private void Update()
    {
        string data;
        // Runs on Unity's main thread, so listeners may use Unity objects, which the receiver
        // thread cannot.
        while (dataReciever.TryDequeue(out data))
        {
            Debug.Log("message from: " + tabletIP);
            // safe thread
            OnDataRecieved.Invoke(data);
        }
    }

    private void OnApplicationQuit()
    {
        DestroyUDPConnection();
    }

    private void OnDestroy()
    {
        // Only the registered instance tears down the shared connection.
        if (Instance == this)
            DestroyUDPConnection();
    }

    public static void DestroyUDPConnection()
    {
        // Clears isRunning first, so the receive loop ends and its shutdown exception is not
        // logged. It then tells the tablet, and closes the socket to release the blocked Receive
        // before aborting the thread.
        if (isRunning && tRec != null)
        {
            Debug.Log("udp destroyed");
            isRunning = false;
            Send(Messages.CloseConnection);
            Thread.Sleep(100);
            if (tRec != null)
            {
                if (receivingUdpClient != null)
                    receivingUdpClient.Close();
                receivingUdpClient = null;
                tRec.Abort();
                Thread.Sleep(100);
                tRec = null;
            }
            Debug.Log("udp destroyed end");
        }
    }

    public static void Send(string datagram)
    {
        string ip = tabletIP;

        // Drops the message without notice when no tablet address is known or it does not split
        // into four integer parts.
        if (string.IsNullOrEmpty(tabletIP) || !CheckIP(tabletIP)) return;

        Debug.Log("send command to tablet: " + datagram);
        // Opens a new socket for each message, and finally always closes it.
        UdpClient sender = new UdpClient();
        sender.Client.SendBufferSize = 1048576; // 1 MByte       
        sender.Client.SendTimeout = 2000; // 2 секунды
        var ep = new IPEndPoint(IPAddress.Parse(ip), remotePort);
        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(datagram);
            sender.Send(bytes, bytes.Length, ep);
        }
        catch (Exception e)
        {
            Debug.LogError("Возникло исключение передачи клиенту: " + e.ToString() + "\n  " + e.Message);
        }
        finally
        {
            sender.Close();
            sender = null;
        }
    }

    public static bool CheckIP(string ip)
    {
        string[] valueParts = ip.Split('.');

        if (valueParts.Length != 4)
            return false;

        int part;
        return int.TryParse(valueParts[0], out part) &&
                int.TryParse(valueParts[1], out part) &&
                int.TryParse(valueParts[2], out part) &&
                int.TryParse(valueParts[3], out part);
    }

    /// <summary>
    /// Socket errors are logged only while isRunning is true, so the exception raised by closing
    /// the socket during shutdown stays silent.
    /// </summary>
    static void Receiver()
    {
        try
        {
            isRunning = true;
            receivingUdpClient = new UdpClient(localPort);
            receivingUdpClient.Client.ReceiveBufferSize = 1048576; // 1 MByte
            IPEndPoint RemoteIpEndPoint = null;
            while (isRunning)
            {
                // Blocks until a datagram arrives; the text is queued before the sender address is
                // updated.
                byte[] receiveBytes = receivingUdpClient.Receive(ref RemoteIpEndPoint);
                dataReciever.Enqueue(Encoding.UTF8.GetString(receiveBytes));
                tabletIP = RemoteIpEndPoint.Address.ToString();

                // When Before(":") gives a non-empty result, that result becomes the stored
                // address.
                var ipBeforeColon = tabletIP.Before(":");
                if (!string.IsNullOrEmpty(ipBeforeColon))
                    tabletIP = ipBeforeColon;
            }
        }
        catch (Exception e)
        {
            // если произошло исключение (interrupt) останавливаем поток.
            if (isRunning)
                Debug.LogError(e.Message);
        }
        finally
        {
            if (receivingUdpClient != null)
                receivingUdpClient.Close();
            receivingUdpClient = null;
        }
    }
}
