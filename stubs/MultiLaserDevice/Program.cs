// Stand-in for the MultiLaser's firmware: it reads commands ending in "\r" from standard input
// and answers on standard output in the reply format "\r<COMMAND>=<DATA>\r". A query answers the
// value stored under its key, a setting stores its value, anything else gets the banner. It
// starts from the KEY=VALUE table file named by its argument (multilaser.txt beside this file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MultiLaserDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    table[line.Substring(0, equals).Trim().ToUpper()] = line.Substring(equals + 1).Trim();
                }
            }

            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            StringBuilder command = new StringBuilder();
            int next;
            while ((next = input.ReadByte()) >= 0)
            {
                if (next == '\n')
                {
                    continue;
                }
                if (next != '\r')
                {
                    command.Append((char)next);
                    continue;
                }
                string reply = Answer(table, command.ToString().Trim());
                command.Clear();
                if (reply != null)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(reply);
                    output.Write(bytes, 0, bytes.Length);
                    output.Flush();
                }
            }
            return 0;
        }

        /// <summary>
        /// "?bpt" answers "\r?BPT=" and the value under "BPT"; "1.le=1" stores "1" under "1.LE"
        /// and answers "\r1.LE=1\r". An empty line gets no answer.
        /// </summary>
        static string Answer(Dictionary<string, string> table, string command)
        {
            if (command.Length == 0)
            {
                return null;
            }
            string upper = command.ToUpper();
            int equals = upper.IndexOf('=');
            if (equals < 0 && upper.Contains("?"))
            {
                string value;
                table.TryGetValue(upper.Replace("?", ""), out value);
                return "\r" + upper + "=" + value + "\r";
            }
            if (equals > 0)
            {
                table[upper.Substring(0, equals)] = command.Substring(equals + 1);
                return "\r" + upper + "\r";
            }
            return "\rJalrilia\r";
        }
    }
}
