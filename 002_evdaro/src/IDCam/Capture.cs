namespace IDCam
{
    /// <summary>
    /// The startup tasks object App.OnStartup creates (App.StartupTasks); the program keeps it and
    /// gives it no work of its own.
    /// </summary>
    internal class Capture
    {
    }
}
