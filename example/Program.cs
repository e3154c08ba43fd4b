// The start: builds the scene, then reads one command a line (typed or piped in) and prints the
// screen after each.
using System;

var scene = new Scene();
Console.WriteLine(scene.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line.Trim());
    Console.WriteLine(scene.Do(line.Trim()));
}
