/*
 * Integration tests that run two built .NET Framework executables under mono as child processes
 * and compare each exit code with its whole standard output. Built turns a project name into the
 * executable's path once, in static fields. Script makes a new shell script in a fresh temporary
 * folder whose path contains a space. Run starts a command with input and output redirected and
 * returns the pair of exit code and output. One gap test drops to uid and gid 65534 through
 * setpriv, and the other tests keep the test runner's own user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Xunit;

[assembly: SupportedOSPlatform("linux")]

namespace Tests
{
    // Each test starts a built .exe under mono, as a user does, and reads its exit code and output.
    public class ProgramTests
    {
        /// <summary>
        /// Only a path is built here, so nothing is checked until a test starts the file.
        /// </summary>
        static readonly string Calculator = Built("001_Calculator", "Calculator.exe");
        static readonly string Gap = Built("002_gap", "gap.exe");

        [Theory]
        [InlineData("9.00", "7", "+", "2")]
        [InlineData("9.00", "7", "加", "2")]
        [InlineData("9.00", "7", "add", "2")]
        [InlineData("9.00", "7", "p", "2")]
        [InlineData("14.00", "7", "x", "2")]
        [InlineData("14.00", "7", "乘", "2")]
        [InlineData("14.00", "7", "m", "2")]
        [InlineData("3.50", "7", "/", "2")]
        [InlineData("3.50", "7", "除", "2")]
        [InlineData("3.50", "7", "d", "2")]
        [InlineData("5.00", "7", "-", "2")]
        [InlineData("5.00", "7", "减", "2")]
        [InlineData("5.00", "7", "s", "2")]
        [InlineData("9.00", "7", "+", "2", "5")]
        public void CalculatorPrintsTheResultWithTwoDecimals(string result, params string[] args)
        {
            // The collection expression puts mono and the executable before the test's arguments.
            // The last row expects an extra trailing argument to leave the result unchanged.
            Assert.Equal((0, result + "\n"), Run(["mono", Calculator, .. args]));
        }

        [Theory]
        [InlineData("请在命令行下运行")]
        [InlineData("参数不足, 请重试", "1", "+")]
        [InlineData("未知符号, 请重试", "1", "?", "2")]
        [InlineData("数字无效, 请重试", "1", "+", "two")]
        public void CalculatorTellsWhatIsWrong(string message, params string[] args)
        {
            // These messages still exit with code 0, while gap's errors exit with 1.
            Assert.Equal((0, message + "\n"), Run(["mono", Calculator, .. args]));
        }

        [Theory]
        [InlineData("[Error]No_argument\n简介: 以管理员模式运行指定程序或脚本 作者: 酷安@示例作者 2025.2.17-1\n用法: gap.exe 文件路径\n")]
        [InlineData("[Error]File_not_found\n", "no such file")]
        public void GapChecksItsArgument(string output, params string[] args)
        {
            Assert.Equal((1, output), Run(["mono", Gap, .. args]));
        }

        // A path with a space comes split in two, as the restarted copy receives it.
        [Theory]
        [InlineData]
        [InlineData("<restart>")]
        public void GapAsRootStartsTheScript(params string[] marker)
        {
            // With no marker, the script path is split at its space into two arguments, such as
            // ".../my" and "dir/a.sh". Both rows expect the script to run.
            Assert.Equal((0, "started\n"), Run(["mono", Gap, .. marker, .. Script().Split(' ')]));
        }

        [Fact]
        public void GapAsRootReportsAFileThatCannotStart()
        {
            // This is in the same kind of new folder as a script but is plain text without the
            // execute bit. Its error text comes from the system, so only the shape of the output
            // is matched.
            string text = Path.ChangeExtension(Script(), ".txt");
            File.WriteAllText(text, "not a program\n");
            var (code, output) = Run("mono", Gap, text);
            Assert.Equal(1, code);
            Assert.Matches(@"^\[Error\]Error_running_program: .+\n\[Info\]Press_any_key_to_exit\n$", output);
        }

        [Fact]
        public void GapWithoutRootRestartsAndStops()
        {
            string script = Script();
            string gap = Path.Combine(Path.GetDirectoryName(script), "gap.exe");
            File.Copy(Gap, gap);
            // setpriv switches to uid and gid 65534 with no extra groups. env then changes to the
            // script's folder before mono runs the copy of gap placed there.
            var (code, output) = Run("setpriv", "--reuid=65534", "--regid=65534", "--clear-groups", "env", "--chdir=" + Path.GetDirectoryName(script), "mono", gap, script);
            Assert.Equal(1, code);
            // The restarted copy writes to the same console as the first one, at the same time.
            foreach (string line in new[] { "[Error]No_administrator_privileges", "[Info]Waiting_for_user_authorization",
                "[Info]Please_wait_for_the_program_to_restart", "[Error]Failed_to_get_administrator_privileges" })
            {
                Assert.Contains(line + "\n", output);
            }
            // The script must never have run.
            Assert.DoesNotContain("started", output);
        }

        static string Built(string project, string exe)
        {
            // The tests run from tests/bin/<configuration>/net10.0/.
            DirectoryInfo configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            // From net10.0 the path goes up four levels to the repository root. With Debug, for
            // example, it becomes 001_Calculator/bin/Debug/net48/Calculator.exe.
            return Path.Combine(configuration.Parent.Parent.Parent.FullName, project, "bin", configuration.Name, "net48", exe);
        }

        // An executable script, in a new folder with a space in its name, that prints "started".
        static string Script()
        {
            // A random parent per call keeps each test's files apart.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "my dir")).FullName;
            string script = Path.Combine(folder, "a.sh");
            File.WriteAllText(script, "#!/bin/sh\necho started\n");
            // This is octal 755 written in binary groups of three.
            File.SetUnixFileMode(script, (UnixFileMode)0b111_101_101); // rwxr-xr-x
            return script;
        }

        static (int, string) Run(params string[] command)
        {
            // The rest of the command goes in as a list of arguments, so no shell splits or quotes
            // them.
            ProcessStartInfo startInfo = new ProcessStartInfo(command[0], command[1..])
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            startInfo.Environment["LANG"] = "C.UTF-8";
            using Process process = Process.Start(startInfo);
            // Closed input answers the programs' wait for a key.
            process.StandardInput.Close();
            // Reading to the end before WaitForExit keeps a child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }
}
