/*
 * Launches a given file with administrator rights. Main joins the arguments into one path and
 * checks that the file exists; if the process is not elevated, it relaunches itself with the
 * "runas" verb and puts a "<restart>" marker in front of the path. A relaunched copy that is still
 * not elevated waits for a key and exits instead of prompting again. Once elevated, RunProgram
 * starts the file. Every branch ends in Environment.Exit: 1 on failure or after a relaunch, and 0
 * after a successful start.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace gap
{
    class Program
    {
        static void Main(string[] args)
        {
            string arg = "";
            bool is_restart = false;
            if (args.Length == 0)
            {
                Console.WriteLine("[Error]No_argument");
                Console.WriteLine("简介: 以管理员模式运行指定程序或脚本 作者: 酷安@示例作者 2025.2.17-1");
                Console.WriteLine("用法: gap.exe 文件路径");
                Environment.Exit(1);
            }
            else
            {
                // The marker is dropped, so the remaining arguments rebuild the same path as in
                // the first run.
                if (args[0] == "<restart>")
                {
                    is_restart = true;
                    for (int i = 1;i < args.Length;i++)
                    {
                        // Pieces split at spaces are rejoined with single spaces, for example
                        // "C:\My" and "Tool.exe" become "C:\My Tool.exe"; runs of several spaces
                        // collapse to one.
                        arg += args[i] + " ";
                    }
                }
                else
                {
                    is_restart = false;
                    for (int i = 0;i < args.Length;i++)
                    {
                        arg += args[i] + " ";
                    }
                }
                // Removes the separator added after the last piece.
                arg = arg.TrimEnd(' ');
            }
            if (!File.Exists(arg))
            {
                Console.WriteLine("[Error]File_not_found");
                Environment.Exit(1);
            }
            if (!IsRunningAsAdmin())
            {
                if (!is_restart)
                {
                    Console.WriteLine("简介: 以管理员模式运行指定程序或脚本 作者: 酷安@示例作者");
                    Console.WriteLine("[Error]No_administrator_privileges");
                    Console.WriteLine("[Info]Waiting_for_user_authorization");
                    // The path goes unquoted; the elevated copy splits it at spaces again and the
                    // restart branch rejoins it.
                    RestartAsAdmin($"<restart> {arg}");
                }
                else
                {
                    Console.WriteLine("[Error]Failed_to_get_administrator_privileges");
                    Console.WriteLine("[Info]Press_any_key_to_exit");
                    Console.ReadKey();
                    Environment.Exit(1);
                }
            }
            else
            {
                if (!RunProgram(arg))
                {
                    Console.WriteLine("[Info]Press_any_key_to_exit");
                    Console.ReadKey();
                    Environment.Exit(1);
                }
                Environment.Exit(0);
            }
        }

        private static bool IsRunningAsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static void RestartAsAdmin(string arguments)
        {
            // Verb "runas" takes effect only with UseShellExecute set to true.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Assembly.GetEntryAssembly().Location,
                Verb = "runas",
                Arguments = arguments
            };

            try
            {
                Process.Start(startInfo);
                Console.WriteLine("[Info]Please_wait_for_the_program_to_restart");
            }
            catch (Win32Exception)
            {
                Console.WriteLine("[Error]User_refuses_to_provide_administrator_privileges");
            }
            // Exits in both outcomes, so the non-elevated copy never runs the file itself.
            Environment.Exit(1);
        }
        
        /// <summary>
        /// Returns false and prints the message if starting throws; it does not wait for the
        /// started process.
        /// </summary>
        private static bool RunProgram(string programPath)
        {
            try
            {
                Process.Start(programPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Error]Error_running_program: " + ex.Message);
                return false;
            }
            return true;
        }
    }
}
