using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part. It loads the first scene, or the one its first argument
/// names, runs the frames at 60 per second and passes on the commands typed on standard input. A
/// blank window lets Windows Forms read Shift and Caps Lock for the scripts.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        Host.Reset();
        Scenes.Register();
        Form window = new Form { Text = "Game" };
        window.Show();
        X11Keys.Focus(window.Handle);

        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 50 };
        dialogs.Tick += (sender, e) =>
        {
            Form dialog = Dialogs.Open();
            if (dialog != null && lines.TryTake(out string line))
            {
                try
                {
                    Dialogs.Run(dialog, line);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        };
        dialogs.Start();

        Host.LoadScene(args.Length > 0 ? args[0] : "Splash");
        Stopwatch clock = Stopwatch.StartNew();
        float waitUntil = 0;
        long frames = 0;
        while (!Host.quitRequested)
        {
            if (Time.unscaledTime >= waitUntil)
            {
                if (lines.TryTake(out string line))
                {
                    try
                    {
                        waitUntil = Time.unscaledTime + Commands.Run(line);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.InnerException?.Message ?? e.Message);
                    }
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
            Host.Frame();
            System.Windows.Forms.Application.DoEvents();
            frames++;
            int ahead = (int)(frames * 1000 / 60 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
        window.Close();
    }
}
