//stand-in for the AsusSwitcher application, which this project does not hold
using System;


namespace AsusSwitcher
{
    static class Program
    {
        static void Main(string[] args)
        {
            String started = "AsusSwitcher started";
            if (args.GetLength(0) >= 1)
            {
                started += " " + String.Join(" ", args);
            }
            System.Console.WriteLine(started);

            //run until a line is read or input ends, as if the user closed it
            System.Console.ReadLine();
        }
    }
}
