// Stand-in for the device's launcher and screen: starts the app's launcher activity, prints the
// screen, then reads one command a line (tap NAME [ROW], type NAME TEXT, done NAME, press BUTTON,
// back, rotate, fontscale SCALE, quit) and prints the screen after each; quit or the end of input closes the app.
using System;
using StandIn;

MainThread.Error += error => Console.Error.WriteLine("! app error: " + error);
Device.Start(typeof(VelraDor.Droid.MainActivity).Assembly);
Console.WriteLine(Device.Screen());
string line;
while (Device.Running && (line = Console.ReadLine()) != null)
{
	Console.WriteLine("> " + line);
	try { Console.WriteLine(Device.Run(line)); }
	catch (Exception error) { Console.Error.WriteLine("! app error: " + (error.InnerException ?? error)); }
}
if (Device.Running) Device.Quit();
