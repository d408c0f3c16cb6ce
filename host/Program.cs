// The start: builds the scene, starts the host (the part of the manager's HUD) and runs its frames,
// reading typed lines and printing the screen's texts after each.
using System;

var scene = new Scene();
scene.manager.StartHost();
scene.Frames(5);
Console.WriteLine(scene.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    scene.Type(line);
    scene.Frames(5);
    Console.WriteLine("-- screen --");
    Console.WriteLine(scene.Screen());
}
scene.manager.StopHost();
