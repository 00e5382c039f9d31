using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Windows.Kinect;
using XMLSystem.Settings;

// Base of the tests: a fresh engine world and settings, in a working directory of its own.
public abstract class EngineTest : IDisposable
{
    readonly string oldDirectory = Directory.GetCurrentDirectory();
    protected readonly string WorkDir = Path.Combine(Path.GetTempPath(), "sandbox-test-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory(WorkDir);
        Directory.SetCurrentDirectory(WorkDir);
        Engine.Reset();
        KinectSensor.SetDepth(null);
        XMLSettings.ReloadXML("Settings.xml");
    }

    protected static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
            Engine.Frame(deltaTime);
    }

    // The replay file depthData.bin: frames of 512 x 424 samples in mm, row by row; it may be rewritten while it plays.
    protected static void WriteDepth(int frames, Func<int, int, int, ushort> depth)
    {
        using (var bw = new BinaryWriter(new FileStream("depthData.bin", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)))
        {
            bw.Write(512 * 424);
            for (int f = 0; f < frames; f++)
                for (int y = 0; y < 424; y++)
                    for (int x = 0; x < 512; x++)
                        bw.Write(depth(f, x, y));
        }
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        Directory.SetCurrentDirectory(oldDirectory);
        try { Directory.Delete(WorkDir, true); } catch (IOException) { }
    }
}
