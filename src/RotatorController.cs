/*
 * Opens a serial port at Start and starts a background thread that writes an azimuth and elevation
 * command about once per second. Update copies those two values from satelliteManager each frame,
 * and the thread keeps writing until OnDestroy.
 */
using UnityEngine;
using System.IO.Ports;
using System.Globalization;
using System.Threading;

public class RotatorController : MonoBehaviour
{
    public string portName = "COM3";
    public int baudRate = 9600;
    public Parity parity;
    public int dataBits = 8;
    public StopBits stopBits = StopBits.One;
    public SatelliteManager satelliteManager;

    private double azimuth;
    private double elevation;
    private SerialPort serialPort;
    private Thread thread;
    private readonly ManualResetEvent stopSending = new ManualResetEvent(false);

    void Start()
    {
        serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
        serialPort.Open();

        thread = new Thread(SendSerialCommands);
        thread.Start();
    }

    void Update()
    {
        azimuth = satelliteManager.Azimuth;
        elevation = satelliteManager.Elevation;
    }

    void SendSerialCommands()
    {
        while (!stopSending.WaitOne(0))
        {
            // Azimuth 45.2 and elevation 7 become "045.2;007.0" followed by a carriage return. The
            // invariant culture keeps the decimal separator a dot.
            string command = string.Format(CultureInfo.InvariantCulture, "{0:000.0};{1:000.0}\r", azimuth, elevation);
            serialPort.Write(command);
            // Waiting on the event paces the loop at one second and also wakes it at once when
            // stopSending is set.
            stopSending.WaitOne(1000);
        }
    }

    void OnDestroy()
    {
        // The sender loop ends before the port closes, so no write follows the close.
        stopSending.Set();
        thread?.Join();
        serialPort.Close();
    }
}
