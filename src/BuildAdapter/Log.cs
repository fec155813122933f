namespace BuildAdapter
{
    /// <summary>
    /// Log output that absorbs build differences; every line goes to Unity's console.
    /// </summary>
    public static class Log
    {
        public static void Info(string msg)
        {
            UnityEngine.Debug.Log(msg);
        }

        public static void Error(string msg)
        {
            UnityEngine.Debug.LogError(msg);
        }
    }
}
