/*
 * Evaluates one arithmetic expression passed as three command-line arguments (number, operator,
 * number) and prints the result to two decimals, or a message for missing, invalid or unknown
 * input.
 */
using System;

namespace Calculator {
    class Program {
        public static void Main(string[] args) {
            // With no arguments it only prints a notice and waits for a key press before exiting.
            if (args.Length == 0) {
                Console.WriteLine("请在命令行下运行");
                Console.ReadKey();
            }
            else if (args.Length < 3) {
                Console.WriteLine("参数不足, 请重试");
            }
            else {
                double a;
                // Arguments after the third are ignored.
                string op = args[1];
                double c;

                // The non-short-circuit | runs both TryParse calls, so a and c are both definitely
                // assigned before any branch reads them.
                if (!double.TryParse(args[0], out a) | !double.TryParse(args[2], out c)) {
                    Console.WriteLine("数字无效, 请重试");
                }
                else if (op == "+" | op == "加" | op == "add" | op == "p") {
                    Console.WriteLine((a + c).ToString("F2"));
                }
                else if (op == "x" | op == "乘" | op == "m") {
                    Console.WriteLine((a * c).ToString("F2"));
                }
                else if (op == "/" | op == "除" | op == "d") {
                    // Double division does not throw: 5 / 0 yields infinity and 0 / 0 yields NaN.
                    Console.WriteLine((a / c).ToString("F2"));
                }
                else if (op == "-" | op == "减" | op == "s") {
                    Console.WriteLine((a - c).ToString("F2"));
                }
                else {
                    Console.WriteLine("未知符号, 请重试");
                }
            }
        }
    }
}
