/*
 * Runs the tidy command through its constructor, prints any escaping exception in red on standard
 * error, then restores the console colour.
 */
using System;

namespace TidyCmd
{
    class Program
    {
        static void Main(string[] args)
        {
			ConsoleColor saveColor = Console.ForegroundColor;
			try
			{
				new TidyCmd(args);
			}
			catch (Exception ex)
			{
				Console.ForegroundColor = ConsoleColor.Red;
				Console.Error.WriteLine("Exception - " + ex.Message);
			}
			finally
			{
				Console.ForegroundColor = saveColor;
			}
        }
    }
}
