// The start: plays the FivePD host's part for the callout (offer, accept, arrival, a player putting fires out, end)
// while it runs the game clock. Usage: dotnet run --project example -- "<department>" "<callsign>" [second]
using System.Reflection;
using CalloutAPI;
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;

var type = typeof(DevelopingFire.DevelopingFire).Assembly.GetTypes().First(t => t.GetCustomAttribute<CalloutPropertiesAttribute>() != null);
var properties = type.GetCustomAttribute<CalloutPropertiesAttribute>()!;
var callout = (Callout)Activator.CreateInstance(type)!;
Console.WriteLine($"Offered: {properties.Name} by {properties.Author}, version {properties.Version}, probability {properties.Probability}");
Console.WriteLine($"{callout.ShortName}, code {callout.ResponseCode}, start distance {callout.StartDistance} m\n{callout.CalloutDescription}\n");

Callout.LoggedInPlayer = new PlayerData { Department = args[0], Callsign = args[1] };
BaseScript.Speed = 100;
await callout.Init();
var site = callout.Location;

int now = 0;
var steps = new List<(int At, Action Do)>
{
    (16, Count), (20, () => callout.OnStart(new Ped())), (46, Count), (106, Count),
    (120, () => { callout.OnCancelBefore(); Count(); }),
};
if (args.Length > 2)
    steps.Add((int.Parse(args[2]), () =>
    {
        StopFireInRange(site.X, site.Y, site.Z, 100f);
        Console.WriteLine($"{now} s: the player puts out every fire within 100 m");
    }));
foreach (var step in steps.OrderBy(s => s.At))
{
    BaseScript.RunFor((step.At - now) * 1000);
    now = step.At;
    step.Do();
}

void Count() => Console.WriteLine($"{now} s: {GetNumberOfFiresInRange(site.X, site.Y, site.Z, 100f)} fires burning within 100 m of {site}");
