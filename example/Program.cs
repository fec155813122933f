// The start: does the engine's part that a scene file would do (Scene.cs), then runs the stand-in
// engine's player loop with its console.
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        Player.Init();
        Scene.Build();
        Host.Run();
    }
}
