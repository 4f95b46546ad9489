// Stands in for the phone: a device and a renderer, not rebuilt. The console: the app runs on the
// phone (Phone.cs); commands come from standard input, one a line, and the screen is printed after
// each. PHONE_STORAGE names the file of the phone's secure storage (empty: a new one each run).
using PhoneHost;

var storage = Environment.GetEnvironmentVariable("PHONE_STORAGE");
using var phone = Phone.Start(storage == "" ? Path.GetTempFileName() : storage ?? Path.Combine(Path.GetTempPath(), "selsario-phone-storage.json"));
while (Console.ReadLine() is string line)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (words.Length == 0)
        continue;
    if (words[0] == "quit")
        break;
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (words[0], words.Length)
        {
            case ("show", 1): break;
            case ("tap", 2): phone.Tap(words[1]); break;
            case ("type", 3): phone.Type(words[1], words[2]); break;
            case ("enter", 2): phone.Enter(words[1]); break;
            case ("select", 3): phone.Select(words[1], int.Parse(words[2])); break;
            case ("swipe", 2): phone.Swipe(words[1]); break;
            case ("refresh", 2): phone.Refresh(words[1]); break;
            case ("navigate", 3): phone.Navigate(words[1], words[2]); break;
            case ("go", 2): phone.Go(words[1]); break;
            case ("back", 1): phone.Back(); break;
            default: throw new ArgumentException("commands: show | tap N|Name | type N|Name text | enter N|Name | select N|Name index | swipe N|Name | refresh N|Name | navigate N|Name address | go Route | back | quit");
        }
    }
    catch (Exception e) when (e is ArgumentException or FormatException)
    {
        Console.WriteLine("?? " + e.Message);
        continue;
    }
    catch (InvalidOperationException)
    {
        // The crash is printed where it happened; the phone goes on.
    }
    Console.WriteLine(phone.Show());
}
