/*
 * Each test gets its own temporary home, filled by a shell script before anything else starts, and
 * owns the server end of the pipe as a field. This means the pipe already exists when the program
 * starts and tries to connect. Processes run under mono receive that home and a library path, and
 * the test waits for their windows by comparing xdotool window lists. It then drives the mouse and
 * keyboard with xdotool and checks what arrives on the pipe. Dispose kills any process still
 * running, closes the pipe and deletes the home.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Xunit;

namespace wxocr.Tests
{
    // wxocr.exe started as Program.Main runs it, with the stand-ins built by stubs/build.sh, a fake
    // WeChat in its own HOME, on the DISPLAY (Xvfb); the test serves the pipe.
    public class EndToEndTests : IDisposable
    {
        /// <summary>
        /// Walks up from the test binary's folder until an ancestor contains a stubs folder.
        /// </summary>
        private static readonly string Stubs = FindStubs();
        private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// xUnit creates one instance per test, so each test creates and frees the single allowed
        /// instance of this pipe name. Asynchronous mode backs WaitForConnectionAsync.
        /// </summary>
        private readonly NamedPipeServerStream server = new NamedPipeServerStream("MyDataPipezy", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        /// <summary>
        /// The path is quoted so the mono argument survives spaces in the folder name.
        /// </summary>
        private static readonly string WxocrExe = $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wxocr.exe")}\"";
        /// <summary>
        /// This is not readonly because StartsWithoutDpiLibrary replaces it before the program is
        /// started.
        /// </summary>
        private string libraries = Path.Combine(Stubs, "bin");
        private Process picture;
        private Process program;

        public EndToEndTests()
        {
            Directory.CreateDirectory(home);
            // Waiting for the script to exit ensures the home is complete before a test runs.
            Start("bash", $"\"{Stubs}/fake-wechat.sh\" \"{home}\"").WaitForExit();
        }

        public void Dispose()
        {
            // Either field is still null if the test failed before starting that process.
            foreach (Process process in new[] { picture, program }.Where(p => p != null && !p.HasExited))
            {
                process.Kill();
            }
            server.Dispose();
            Directory.Delete(home, true);
        }

        private static string FindStubs()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs");
        }

        private Process Start(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false };
            // Only processes run under mono get the test home and library path; display and
            // xdotool inherit the test's own environment.
            if (file == "mono")
            {
                info.EnvironmentVariables["HOME"] = home;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                info.EnvironmentVariables["LD_LIBRARY_PATH"] = libraries;
            }
            return Process.Start(info);
        }

        private static string[] VisibleWindows()
        {
            // An empty name pattern matches every visible top-level window, and xdotool prints one
            // window id per line.
            using (Process search = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --maxdepth 1 --name \"\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = search.StandardOutput.ReadToEnd();
                search.WaitForExit();
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        // Starts a process and waits for a new visible window (Mono's windows carry no class or pid to wait for).
        private Process StartWithWindow(string file, string arguments)
        {
            string[] before = VisibleWindows();
            Process process = Start(file, arguments);
            // The loop continues while every current id was already present, for at most 300 × 200
            // ms, or 60 seconds.
            for (int i = 0; VisibleWindows().All(before.Contains); i++)
            {
                Assert.True(i < 300, file + " showed no window");
                Thread.Sleep(200);
            }
            return process;
        }

        [Fact]
        public void DragOverHyphenatedLinesSendsJoinedText()
        {
            string png = Path.Combine(home, "picture.png");
            using (var bitmap = new Bitmap(500, 280))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 36))
            {
                g.Clear(Color.White);
                // Each hyphen ends a line, so the expected result has the broken words joined and
                // the line breaks removed.
                g.DrawString("inter-\nnation-\nal law", font, Brushes.Black, 10, 10);
                bitmap.Save(png);
            }
            // Placing the picture at +0+0 puts the text under the screen coordinates that the drag
            // uses.
            picture = StartWithWindow("display", $"-geometry +0+0 \"{png}\"");
            // Listening starts before the program does, so its connection completes this task.
            var connected = server.WaitForConnectionAsync();
            program = StartWithWindow("mono", WxocrExe);

            // The drag from (5,5) to (480,260) covers the text drawn at (10,10) in the 500×280
            // picture, and the middle move produces a mouse-move event during the drag.
            Start("xdotool", "mousemove 5 5 mousedown 1 mousemove 200 150 mousemove 480 260 mouseup 1");
            Assert.True(connected.Wait(60000));
            using (var reader = new StreamReader(server))
            {
                // ReadToEnd returns only after the client closes its end of the pipe.
                Assert.Equal("international law", reader.ReadToEnd());
            }
        }

        [Fact]
        public void EscapeEndsWithoutSending()
        {
            var connected = server.WaitForConnectionAsync();
            program = StartWithWindow("mono", WxocrExe);

            Start("xdotool", "key Escape");
            Assert.True(program.WaitForExit(30000));
            // Escape must close the program without it ever connecting to the pipe.
            Assert.False(connected.IsCompleted);
        }

        // As on Windows 7, which has no shcore.dll: the program still starts.
        [Fact]
        public void StartsWithoutDpiLibrary()
        {
            // Pointing the library path at the temporary home instead of the built bin folder,
            // then running the Escape scenario, checks startup without those libraries.
            libraries = home;
            EscapeEndsWithoutSending();
        }
    }
}
