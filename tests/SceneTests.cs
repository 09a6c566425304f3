/*
 * Tests the built program end to end by starting it through dotnet as a child process and checking
 * its standard output, standard error, exit code and the files it leaves in its working folder.
 * Start gives each run its own temporary folder. The outdoors test reads the frames on a
 * background task while waiting up to 90 s for the process to exit, then checks the timing, the
 * colors, the first frame's layout and the recorded sound. The template test kills its run after
 * two seconds, and the last test covers an unknown scene name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NAudio.Wave;
using Xunit;

namespace VELRARIO.Tests
{
    /// <summary>
    /// Runs the built program the way a user does, in a temporary working folder, with standard
    /// input and output redirected.
    /// </summary>
    public class SceneTests
    {
        /// <summary>
        /// Framebuffer.Draw writes this at the start of every frame, so splitting on it separates
        /// frames.
        /// </summary>
        private const string FrameStart = "\x1b[?25l\x1b[H";

        private static Process Start(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Directory.CreateTempSubdirectory().FullName,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Arguments after the DLL reach Main as args, so calling Start with no arguments plays
            // the default outdoors scene.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VELRARIO.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            return Process.Start(info)!;
        }

        [Fact]
        public async Task OutdoorsPlaysForItsDurationAndRecordsTheWind()
        {
            Stopwatch clock = Stopwatch.StartNew();
            using Process process = Start();
            // The output runs to about 130 MB, so it is read a row at a time.
            var colors = new HashSet<string>();
            int frames = 0;
            string lastLine = "";
            var firstLines = new List<string>();
            Task reading = Task.Run(() =>
            {
                string? line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // Splitting on the marker gives one more piece than there are markers. Draw
                    // ends a frame without a newline, so the next frame's marker falls mid-line.
                    frames += line.Split(FrameStart).Length - 1;
                    foreach (Match color in Regex.Matches(line, @"\x1b\[48;2;\d+;\d+;\d+m")) colors.Add(color.Value);
                    lastLine = line;
                    // 110 lines hold all 110 rows of the first frame; the next frame's start on
                    // the last of them is dropped by the Split below.
                    if (firstLines.Count < 110) firstLines.Add(line);
                }
            });
            bool exited = process.WaitForExit(TimeSpan.FromSeconds(90));
            if (!exited) process.Kill();
            await reading;

            Assert.True(exited, "the scene did not end within 90 s");
            Assert.True(clock.Elapsed.TotalSeconds >= 35, $"the scene ended after {clock.Elapsed.TotalSeconds} s");
            Assert.Equal(0, process.ExitCode);
            // At 30 frames a second, 900 to 1100 frames is about 30 to 37 s.
            Assert.InRange(frames, 900, 1100);
            // Restore's final newline ends the last line, so that line closes with its reset and
            // show-cursor escapes.
            Assert.EndsWith("\x1b[0m\x1b[?25h", lastLine, StringComparison.Ordinal);
            foreach (string color in new[] { "135;206;255", "101;67;33", "50;200;50", "100;150;50" })
            {
                Assert.Contains($"\x1b[48;2;{color}m", colors);
            }
            // In the first frame, plant stems stand on the ground's top row, (101, 67, 33).
            string[][] rows = string.Join("\n", firstLines).Split(FrameStart)[1].Split('\n').Select(row =>
            {
                string color = "";
                // A cell without its own escape keeps the color carried in the variable. For
                // example, "\x1b[48;2;0;0;0m  " gives two cells of "0;0;0", so rows[y][x] is pixel
                // x's color.
                return Regex.Matches(row, @"(?:\x1b\[48;2;([\d;]+)m)* ").Select(cell => cell.Groups[1].Success ? color = cell.Groups[1].Value : color).ToArray();
            }).ToArray();
            // y runs to 108 so that y + 1 stays within the 110 rows.
            int rooted = Enumerable.Range(0, 109).Sum(y => Enumerable.Range(0, 450).Count(x =>
                rows[y + 1][x] == "101;67;33" && (rows[y][x] == "50;200;50" || rows[y][x] == "100;150;50")));
            Assert.True(rooted >= 20, $"{rooted} stem pixels stand on the ground");

            // StartInfo still holds the temporary folder Start chose.
            using var wav = new WaveFileReader(Path.Combine(process.StartInfo.WorkingDirectory, "waveout.wav"));
            Assert.Equal(new WaveFormat(44100, 16, 1), wav.WaveFormat);
            Assert.InRange(wav.TotalTime.TotalSeconds, 34, 37);
            byte[] data = new byte[wav.Length];
            wav.ReadExactly(data);
            short[] samples = MemoryMarshal.Cast<byte, short>(data).ToArray();
            // Differing extremes show the signal varies; the mean must sit between 1100 and 1300.
            Assert.NotEqual(samples.Min(), samples.Max());
            Assert.InRange(samples.Average(sample => (double)sample), 1100, 1300);
        }

        [Fact]
        public async Task TemplateDrawsBlackFramesUntilKilled()
        {
            using Process process = Start("SceneTemplate");
            // Reading starts before the delay so the pipe keeps draining while the scene draws.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            await Task.Delay(2000);
            Assert.False(process.HasExited);
            process.Kill();

            // Every pixel is a black cell, with one color escape at the start of each row.
            string blackFrame = string.Join("\n", Enumerable.Repeat("\x1b[48;2;0;0;0m" + new string(' ', 450), 110));
            // The piece before the first marker is empty and the last frame may be cut off by the
            // kill, so only frames[1..^1] are compared.
            string[] frames = (await output).Split(FrameStart);
            Assert.True(frames.Length > 3, $"{frames.Length - 1} frames drawn");
            Assert.All(frames[1..^1], frame => Assert.Equal(blackFrame, frame));
        }

        [Fact]
        public void UnknownSceneIsRefused()
        {
            using Process process = Start("Nowhere");
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();

            Assert.Equal(1, process.ExitCode);
            Assert.Contains("Unknown scene: Nowhere", error);
            // No escape on standard output means no frame was drawn before the refusal.
            Assert.DoesNotContain("\x1b", output, StringComparison.Ordinal);
        }
    }
}
