// Stand-in for the Android phone: the console program. The first argument is the deep link the
// app is opened with; commands are read from standard input, one a line.
using System;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var phone = new Phone())
            {
                var busy = true;
                phone.Output += line => { if (!busy) Console.WriteLine(line); };
                Console.WriteLine("phone: " + Phone.Commands);
                Console.Write(phone.Start(args.Length > 0 ? args[0] : null));
                busy = false;
                string command;
                while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
                {
                    busy = true;
                    Console.WriteLine("> " + command);
                    Console.Write(phone.Do(command));
                    busy = false;
                }
            }
            return 0;
        }
    }
}
