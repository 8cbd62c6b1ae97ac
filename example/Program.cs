// The host's start: builds the scene and runs the player loop until Application.Quit.
class Program
{
    static void Main()
    {
        Scene.Build();
        UnityEngine.Host.Run();
    }
}
