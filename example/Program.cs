// The example: builds the team screen, then reads one command a line from standard input and
// prints what happened and what the screen shows, until the input ends.
using System;
using Example;

using var screen = new TeamScreen(seed: 1);
foreach (string line in screen.Report())
{
    Console.WriteLine(line);
}
for (string command; (command = Console.ReadLine()) != null;)
{
    Console.WriteLine("> " + command);
    screen.Run(command);
    foreach (string line in screen.Report())
    {
        Console.WriteLine("  " + line);
    }
}
