/*
 * Drives the app through Player with scripted input lines and checks the first-start screens, the
 * saved numbers, the error panels and the links. Each test gets its own empty PlayerPrefs file, so
 * a start begins with no saved numbers. Play feeds the lines and returns once the input, the waits
 * and the coroutines are done, and Output captures the console text written during a call.
 */
using System;
using System.IO;
using Xunit;

// The engine stand-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests {
	public StartTests() {
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
	}

	public static Player Play(Player player, params string[] lines) {
		player.Play(new StringReader(string.Join("\n", lines)));
		return player;
	}

	public static string Output(Action action) {
		var output = new StringWriter();
		Console.SetOut(output);
		action();
		// Restores an auto-flushing standard output so that later writes reach the terminal again.
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		return output.ToString();
	}

	[Fact]
	public void FirstStartShowsTheSettingsAndKeepsNoShortNumber() {
		// The test expects "12" to leave the first number in place.
		var player = Play(new Player(false, true), "SetMyNumber 09011112222", "SetMyNumber 12");
		Assert.StartsWith("screen: SettingGUIs", player.screen);
		Assert.Equal("09011112222", player.main.mynumber);
	}

	[Fact]
	public void SetNumberStoresBothNumbersAndTheNextStartOpensTheMap() {
		var player = Play(new Player(false, true), "SetMyNumber 09011112222", "SetLoverNumber 09033334444", "SetNumber");
		Assert.StartsWith("screen: MapGUIs", player.screen);
		// A new Player reads the same PlayerPrefs file, as a restart would.
		var next = new Player(false, true);
		Assert.Equal(("09011112222", "09033334444"), (next.main.mynumber, next.main.agreenumber));
		Assert.True(next.main.MapGUIs.active && !next.main.SettingGUIs.active);
	}

	[Fact]
	public void GPSErrorShowsUntilAFixAndNETErrorWhileOffline() {
		var player = Play(new Player(false, true), "net off", "wait 0.3");
		Assert.Contains("GPSError NETError", player.screen);
		Play(player, "gps 35.6895 139.6917", "net on", "wait 0.3");
		Assert.DoesNotContain("Error", player.screen);
	}

	[Fact]
	public void LinksOpenThePortalSites() {
		string output = Output(() => Play(new Player(false, true), "GotoBravarix", "Goto7k7q"));
		Assert.Contains("OpenURL http://www.games-portal.example", output);
		Assert.Contains("OpenURL http://www.minigames.example", output);
	}
}
