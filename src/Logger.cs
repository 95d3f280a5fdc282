/*
 * Opens a text file under Application.dataPath in append mode at Start, writes timestamped lines
 * through Log, and closes the file in OnDestroy.
 */
using UnityEngine;
using System.IO;

public class Logger : MonoBehaviour
{
    public string logFileName = "log.txt";
    private StreamWriter logStreamWriter;

    private void Start()
    {
        string logFilePath = Path.Combine(Application.dataPath, logFileName);

        logStreamWriter = new StreamWriter(logFilePath, true);

        Debug.Log("Writing log to: " + logFilePath);
    }

    private void OnDestroy()
    {
        if (logStreamWriter != null)
        {
            logStreamWriter.Close();
        }
    }

    public void Log(string message)
    {
        // Calls made before Start has opened the writer are dropped.
        if (logStreamWriter == null)
        {
            return;
        }

        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        logStreamWriter.WriteLine(timestamp + ": " + message);
        // Flushing after each line keeps the file current even if OnDestroy never runs.
        logStreamWriter.Flush();
    }
}
