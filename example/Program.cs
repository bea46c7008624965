// The start: the stand-in phone starts the app, then takes one typed command a line (see README.md).
using System;
using System.Globalization;
using System.Threading.Tasks;
using Stubs;
using TorriDor;

Phone phone = new Phone();
phone.Start(() => new App());
// Reading runs on a worker task so that the loop can keep running the phone's UI queue while no
// line has arrived yet.
Task<string> input = Task.Run(Console.ReadLine);
while (!phone.Closed)
{
    // Settle returns only after 100 ms pass with nothing queued, which also keeps this loop from
    // spinning while it waits for input.
    phone.Settle();
    if (!input.IsCompleted)
    {
        continue;
    }
    string line = input.Result;
    // A null line means standard input has ended.
    if (line == null)
    {
        break;
    }
    input = Task.Run(Console.ReadLine);
    string[] words = line.Trim().Split(' ');
    // This is the trimmed text after the first word; for "tap Privacy policy" it is "Privacy
    // policy", so names with spaces still reach Tap.
    string rest = line.Trim().Substring(words[0].Length).Trim();
    switch (words[0])
    {
        case "tap":
            if (!phone.Tap(rest))
            {
                Console.WriteLine("nothing to tap: " + rest);
            }
            break;
        case "back":
            phone.Back();
            break;
        case "turn":
            phone.Turn();
            Console.WriteLine("browser size: " + phone.Browser.Width + " x " + phone.Browser.Height);
            break;
        case "gps" when rest == "off":
            phone.GpsOff();
            break;
        // This case needs exactly two numbers read with the invariant culture, as in "gps 19.4326
        // -99.1332"; a gps line that matches neither gps case falls through to the unknown command
        // message.
        case "gps" when words.Length == 3 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude):
            phone.Gps(latitude, longitude);
            break;
        case "script" when words.Length >= 2:
            // With only a name, the script is removed; otherwise the text after the name is its
            // answer, so "script taIsPageLoaded N" makes that script answer "N".
            phone.Script(words[1], words.Length == 2 ? null : rest.Substring(words[1].Length).Trim());
            break;
        case "notify":
            phone.Notify(rest);
            break;
        case "start":
            phone.StartKey();
            break;
        case "resume":
            phone.Return();
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}
