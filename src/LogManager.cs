using System;
using System.Collections.Generic;
using UnityEngine;
using SteamSDK;

namespace LogPlugin
{

/// <summary>
/// Forwards log lines to SteamApi on Unity's main thread; callers may log from any thread.
/// </summary>
[DisallowMultipleComponent]
public class LogManager : MonoBehaviour
{
    static LogManager _instance;

    public static LogManager Instance
    {
        get
        {
            if (_instance == null)
            {
                CreateSingleton();
            }
            return _instance;
        }
    }

    // Used to schedule task execution on the main thread
    static readonly Queue<Action> _executionQueue = new Queue<Action>();

    public static LogManager CreateSingleton()
    {
        GameObject obj = new UnityEngine.GameObject();
        obj.name = "LogManager";
        obj.AddComponent<LogManager>();
        return _instance = obj.GetComponent<LogManager>();
    }

    private void Update()
    {
        // Actions run while holding the lock, so a queued action that logs again blocks another
        // thread's Enqueue until the queue is empty.
        lock (_executionQueue)
        {
            while (_executionQueue.Count > 0)
            {
                _executionQueue.Dequeue().Invoke();
            }
        }
    }
    static void Enqueue(Action action)
    {
        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }

    public void logD(string msg)
    {
        SteamApi.PrintLog(msg);
    }

    public static void Log(string msg)
    {
        // The timestamp goes only into Log lines; LogError messages carry none.
        msg = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg;
        BuildAdapter.Log.Info(msg);
        // Only a manager that already exists takes the line, since creating one (a GameObject) from
        // a worker thread is not allowed in Unity; until then the line goes to the log above alone.
        if (_instance != null)
        {
            Enqueue(() => {
                LogManager.Instance.logD(msg);
            });
        }
    }

    /// <summary>
    /// Runs what is still queued, for the last lines logged before the application quits.
    /// </summary>
    public void Quit()
    {
        Update();
    }

    public static void LogError(string msg)
    {
        BuildAdapter.Log.Error(msg);
        if (_instance != null)
        {
            Enqueue(() => {
                Instance.logD(msg);
            });
        }
    }
}
}
