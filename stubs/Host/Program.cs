// Stands in for the phone's owner: starts the app (--data DIR, --server URL, --notification, --location LAT,LON)
// and passes typed commands, or the lines of a file piped in, to the phone until quit or the end of the input.
using System;
using System.Globalization;
using System.Linq;
using Host;
using Xamarin.Forms.GoogleMaps;

var data = "data";
var server = "http://127.0.0.1:5080/";
Position? location = null;
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--data") data = args[++i];
    else if (args[i] == "--server") server = args[++i];
    else if (args[i] == "--location")
    {
        var fix = args[++i].Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        location = new Position(fix[0], fix[1]);
    }
}

var piped = Console.IsInputRedirected;
var phone = new Phone(server, data, args.Contains("--notification"), location)
{
    ReadAnswer = () =>
    {
        var answer = Console.ReadLine();
        if (piped) Console.WriteLine(answer);
        return answer;
    }
};
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (piped) Console.WriteLine("> " + line);
    phone.Run(line);
}
phone.Run("quit");
