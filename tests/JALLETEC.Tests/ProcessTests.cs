/*
 * Starts the built program under mono as a child process whose XDG config and data folders point
 * at a fresh temporary folder, then drives its windows through xdotool. Window polls for a window
 * by title, and Exit clicks the exit picture and confirms the question. The tests then check the
 * exit code, the saved user.config and which windows remain. The language test follows windows
 * only by title, because the Turkish window appears after the first process has ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace JALLETEC.Tests
{
    /// <summary>
    /// Jobs that restart or end the process: the program runs as a child process on the same
    /// display, with settings of its own, and xdotool clicks it as a user would.
    /// </summary>
    public class ProcessTests
    {
        /// <summary>
        /// A random path under the temp folder that does not exist yet; each test gets its own, so
        /// settings saved in one run never reach another.
        /// </summary>
        private readonly string settings = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private static string Xdotool(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process xdotool = Process.Start(start))
            {
                // All output is read before WaitForExit, so a large output cannot fill the pipe
                // and stall both processes.
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output.Trim();
            }
        }

        private static string Window(string title)
        {
            // Polls up to 150 times 200 ms, about 30 seconds, before giving up; when several
            // windows match, the first id listed is used.
            for (int i = 0; i < 150; i++)
            {
                string found = Xdotool("search --name \"" + title + "\"");
                if (found.Length > 0) return found.Split('\n')[0];
                Thread.Sleep(200);
            }
            throw new TimeoutException("No window " + title);
        }

        private Process StartProgram()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALLETEC.exe"));
            start.UseShellExecute = false;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = settings;
            start.EnvironmentVariables["XDG_DATA_HOME"] = settings;
            return Process.Start(start);
        }

        /// <summary>
        /// Clicks the exit picture and answers the question with Return, its first button: Yes.
        /// </summary>
        private static void Exit(string window, string caption)
        {
            Xdotool("mousemove --window " + window + " 1250 26 click 1");
            // The leading ^ anchors the title pattern, so Return goes only to a window whose title
            // starts with caption.
            Xdotool("windowfocus " + Window("^" + caption));
            Xdotool("key Return");
        }

        [Fact]
        public void ExitAsksAndEndsTheProgramOnYes()
        {
            Process program = StartProgram();
            Exit(Window("Q-Metering M-bus Readout V1.0"), "Warning");
            Assert.True(program.WaitForExit(20000));
            Assert.Equal(0, program.ExitCode);
        }

        [Fact]
        public void LanguageClickSavesTheOtherLanguageAndRestarts()
        {
            Process program = StartProgram();
            string english = Window("Q-Metering M-bus Readout V1.0");
            Xdotool("mousemove --window " + english + " 1200 26 click 1");
            Assert.True(program.WaitForExit(20000));

            string turkish = Window("Q-Metering M-bus Okuma V1.0");
            // Single fails the test unless exactly one user.config exists anywhere under the
            // settings folder.
            string saved = File.ReadAllText(Directory.GetFiles(settings, "user.config", SearchOption.AllDirectories).Single());
            Assert.Matches(new Regex("name=\"language\"[^<]*<value>0</value>"), saved);
            Exit(turkish, "Uyar");
            // Waits up to 100 times 200 ms for every Q-Metering window to close, since the
            // restarted program is not the Process held here and cannot be awaited.
            for (int i = 0; i < 100 && Xdotool("search --name \"Q-Metering\"").Length > 0; i++) Thread.Sleep(200);
            Assert.Equal("", Xdotool("search --name \"Q-Metering\""));
        }
    }
}
