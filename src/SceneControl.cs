using System;
using System.Diagnostics;
using System.Threading;

namespace VELRARIO
{
    /// <summary>
    /// Frame control for the scenes: clears and draws the framebuffer around each frame, holds
    /// about 30 frames a second and ends the running scene, and with it the process, when Escape
    /// is pressed or the scene's CheckForExit returns true.
    /// </summary>
    static class SceneControl
    {
        private const double FRAME_TIME = 1.0 / 30;

        /// <summary>
        /// Seconds the last frame took, sleep included.
        /// </summary>
        public static double DeltaTime = 0;
        /// <summary>
        /// Seconds of all frames so far.
        /// </summary>
        public static double ElapsedTime = 0;
        /// <summary>
        /// The running scene's CheckForExit, where it has one, and its Exit.
        /// </summary>
        public static Func<bool>? CheckForExit;
        public static Action? Exit;

        private static Stopwatch FrameTimer = new Stopwatch();

        public static void StartFrame()
        {
            FrameTimer.Restart();
            Framebuffer.Clear();
        }

        public static void EndFrame()
        {
            Framebuffer.Draw();
            double remaining = FRAME_TIME - FrameTimer.Elapsed.TotalSeconds;
            if (remaining > 0) Thread.Sleep(TimeSpan.FromSeconds(remaining));
            DeltaTime = FrameTimer.Elapsed.TotalSeconds;
            ElapsedTime += DeltaTime;
            if (EscapePressed() || (CheckForExit != null && CheckForExit()))
            {
                Exit?.Invoke();
                Framebuffer.Restore();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Console.KeyAvailable throws when standard input is not a terminal, so keys are only
        /// read from one.
        /// </summary>
        private static bool EscapePressed()
        {
            if (Console.IsInputRedirected) return false;
            while (Console.KeyAvailable)
            {
                if (Console.ReadKey(true).Key == ConsoleKey.Escape) return true;
            }
            return false;
        }
    }
}
