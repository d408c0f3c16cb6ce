using System;
using System.IO;
using System.Linq;
using Xunit;

// The engine's state is static: one test at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh scene from host/, started as the start starts it.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly Scene scene = new Scene();
    protected readonly string databaseFolder = Path.Combine(Path.GetTempPath(), "chat-db-" + Guid.NewGuid());

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("FIREBASE_DATABASE_DIR", databaseFolder);
        scene.manager.StartHost();
        scene.Frames(3);
    }

    protected static GameStateInterface Game => GameStateInterface.instance;

    // Each line typed at the start, with the frames after it.
    protected void Type(params string[] lines)
    {
        foreach (string line in lines)
        {
            scene.Type(line);
            scene.Frames(3);
        }
    }

    protected ChatEntry[] Entries(int room) => Game.chatLogHistory.Where(c => c.room == room).ToArray();

    // What the scripts log while action runs.
    protected static string Logged(Action action)
    {
        var error = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    public void Dispose()
    {
        scene.manager.StopHost();
        if (Directory.Exists(databaseFolder))
        {
            Directory.Delete(databaseFolder, true);
        }
    }
}
