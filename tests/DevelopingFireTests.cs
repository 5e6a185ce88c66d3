/*
 * Runs the DevelopingFire callout against the stubbed game and checks its behaviour. Each test
 * starts through Accept, which resets the world, sends console output to a log, sets the logged-in
 * player and awaits Init. Tests then advance game time with BaseScript.RunFor, which resumes the
 * callout's delayed steps in due order. They check fire counts near the site and lines in the log.
 */
using System.Reflection;
using CalloutAPI;
using CitizenFX.Core;
using Xunit;
using static CitizenFX.Core.Native.API;

namespace DevelopingFire.Tests;

// One class, so that the tests, which share the game world and the console, run one at a time; each starts a new game.
public class DevelopingFireTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own log.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    async Task<DevelopingFire> Accept(string department, string callsign)
    {
        // NewGame must come first, so fires and pending resumes from an earlier test cannot leak
        // into this test's counts.
        BaseScript.NewGame();
        // Each frame advances at most 1 real ms × 100, so RunFor(16000) takes at least about 160
        // ms of real time.
        BaseScript.Speed = 100;
        Console.SetOut(log);
        Callout.LoggedInPlayer = new PlayerData { Department = department, Callsign = callsign };
        var callout = new DevelopingFire();
        await callout.Init();
        return callout;
    }

    static int Burning(Vector3 at, float radius = 100f) => GetNumberOfFiresInRange(at.X, at.Y, at.Z, radius);

    /// <summary>
    /// Gives the index of the site holding exactly one fire within 0.01 m of a point 0.87 below its
    /// Z, or -1 if none does; the tight radius keeps sites apart.
    /// </summary>
    static int OpeningSite(DevelopingFire callout) =>
        Array.FindIndex(callout.jobCoords, site => Burning(new Vector3(site.X, site.Y, site.Z - 0.87f), 0.01f) == 1);

    [Fact]
    public async Task Offer_and_accept_start_the_opening_fire_at_the_site()
    {
        var type = typeof(DevelopingFire).Assembly.GetTypes().Single(t => t.GetCustomAttribute<CalloutPropertiesAttribute>() != null);
        var properties = type.GetCustomAttribute<CalloutPropertiesAttribute>()!;
        var offered = (Callout)Activator.CreateInstance(type)!;
        Assert.Equal(("Developing Fire", "Brisavo", "1.0", Callout.Probability.Low), (properties.Name, properties.Author, properties.Version, properties.Probability));
        Assert.Equal(("Developing Fire", 3, 100f), (offered.ShortName, offered.ResponseCode, offered.StartDistance));

        var callout = await Accept("Los Santos University Police", "U1");
        Assert.Equal(1, OpeningSite(callout));
        Assert.Equal(1, Burning(callout.Location));
        Assert.Contains("Subtitle (5000 ms): [CONTROL] A fire has been reported, I've pushed details to your MDT.", log.ToString());
        Assert.Contains("Active Fires:1", log.ToString());
        Assert.Contains("Area marked: 75 m around (-1817.079, 275.686, 84.042), Yellow BigCircle, alpha 100", log.ToString());
    }

    [Theory]
    [InlineData("San Andreas Park Rangers", "R1", 2)]
    [InlineData("Sheriff", "PARKS12", 2)]
    [InlineData("Sheriff", "SAPR3", 2)]
    [InlineData("Sheriff", "LSUP4", 1)]
    [InlineData("San Andreas Fire Department", "FD12", -1)]
    [InlineData("Sheriff", "BC1", -1)]
    public async Task Department_and_callsign_pick_the_site(string department, string callsign, int site)
    {
        var opening = OpeningSite(await Accept(department, callsign));
        // A negative expected site means the choice is not fixed, so any index from 0 to 3 passes.
        if (site >= 0) Assert.Equal(site, opening);
        else Assert.InRange(opening, 0, 3);
        // The warning must appear for the callsign BC1 and be absent for every other row.
        Assert.Equal(callsign == "BC1", log.ToString().Contains("SCP: Department name not recognised, rolling all available callout locations."));
    }

    [Fact]
    public async Task Fire_spreads_in_three_stages_when_nothing_is_put_out()
    {
        var callout = await Accept("San Andreas Park Rangers", "RANGER1");
        // The runs add up, so the counts are taken at 16 s, 46 s and 106 s.
        var counts = new[] { 16000, 30000, 60000 }.Select(ms => { BaseScript.RunFor(ms); return Burning(callout.Location); }).ToArray();
        Assert.Equal(new[] { 2, 5, 7 }, counts);
    }

    [Fact]
    public async Task Pier_first_spread_fire_comes_with_an_explosion()
    {
        DevelopingFire callout;
        int tries = 0;
        // Each Accept starts a new game, so a retry leaves no fires behind; the loop stops after
        // 100 tries.
        do callout = await Accept("Los Santos Police Department", "LSPD1");
        while (OpeningSite(callout) != 0 && ++tries < 100);
        BaseScript.RunFor(16000);
        Assert.Contains("Explosion at (-1634.308, -1079.662, 12.201)", log.ToString());
    }

    [Theory]
    [InlineData(30)]
    [InlineData(50)]
    public async Task Fires_put_out_in_time_hold_back_the_next_stage(int second)
    {
        var site = (await Accept("San Andreas Park Rangers", "RANGER1")).Location;
        BaseScript.RunFor(second * 1000);
        StopFireInRange(site.X, site.Y, site.Z, 100f);
        // Runs on to 106 s, the last stage time, so no later stage may relight the site.
        BaseScript.RunFor(106000 - second * 1000);
        Assert.Equal(0, Burning(site));
    }

    [Fact]
    public async Task Arriving_player_gets_the_extinguisher()
    {
        (await Accept("San Andreas Park Rangers", "RANGER1")).OnStart(new Ped());
        Assert.Contains("Player now carries FireExtinguisher, 2000 rounds, equipped", log.ToString());
    }

    [Theory]
    [InlineData(10)]
    [InlineData(46)]
    public async Task Ending_the_call_removes_every_fire_and_starts_no_more(int second)
    {
        var callout = await Accept("San Andreas Park Rangers", "RANGER1");
        BaseScript.RunFor(second * 1000);
        callout.OnCancelBefore();
        Assert.Equal(0, Burning(callout.Location));
        Assert.Contains("Fires cleared. Active Fires:0", log.ToString());
        // Runs on to 120 s so that any stage still pending would have had its chance to start
        // fires.
        BaseScript.RunFor(120000 - second * 1000);
        Assert.Equal(0, Burning(callout.Location));
    }
}
