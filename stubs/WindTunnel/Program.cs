// Stand-in for the wind-tunnel simulator (wt.exe): prints how it was started and the lines of the
// file it is told to import with -import {file}.
using System;
using System.IO;
using System.Linq;

namespace WindTunnel
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("wt " + string.Join(" ", args));
            int import = Array.IndexOf(args, "-import");
            if (import >= 0)
            {
                // The braces keep a path with spaces whole, so its pieces are joined again.
                string file = string.Join(" ", args.Skip(import + 1)).Trim('{', '}');
                foreach (string line in File.ReadLines(file))
                {
                    Console.WriteLine("wt imports: " + line);
                }
            }
        }
    }
}
