using System;
using DordaRio.Example;

// The start: `dotnet run --project example`, then one command a line on standard input
// (enemy, aim, move, jump, press, wait, variant, skin, hurt, level; see README.md).
var session = new Session();
foreach (var line in session.Describe()) Console.WriteLine(line);
Console.WriteLine(session.Status());
string command;
while ((command = Console.ReadLine()) != null)
{
    if (command.Trim().Length == 0) continue;
    Console.WriteLine($"> {command.Trim()}");
    foreach (var line in session.Run(command)) Console.WriteLine(line);
}
