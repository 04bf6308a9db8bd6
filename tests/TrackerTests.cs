/*
 * Runs Player against TrackerServer on a free loopback port, reached through WWW_PROXY, and checks
 * pushes, partner lookups, ads, zoom and map types. Located gives each device a fresh PlayerPrefs
 * file, saves both numbers and then a fix. The server's positions dictionary is shared by all
 * tests, so each test uses its own numbers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class TrackerTests {
	/// <summary>
	/// Port 0 lets the OS pick a free port, and the static field starts the listener once for the
	/// class.
	/// </summary>
	static readonly TcpListener server = TrackerServer.Start(0);

	public TrackerTests() {
		Environment.SetEnvironmentVariable("WWW_PROXY", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
	}

	// A first start with its own PlayerPrefs file: both numbers set, then the device's fix.
	static Player Located(string mynumber, string agreenumber, string fix, bool free = false) {
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
		return StartTests.Play(new Player(free, false), "SetMyNumber " + mynumber, "SetLoverNumber " + agreenumber, "SetNumber", "gps " + fix);
	}

	[Fact]
	public void APushKeepsMyPositionAndLoadsMyMap() {
		var culture = CultureInfo.CurrentCulture;
		// A culture with a decimal comma checks that coordinates still go out with a dot.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		var me = Located("09011110001", "09033330001", "35.6895 139.6917");
		CultureInfo.CurrentCulture = culture;
		var kept = TrackerServer.positions["09011110001"];
		Assert.Equal(("09033330001", "35.6895", "139.6917"), (kept.agreenumber, kept.coodx, kept.coody));
		Assert.Contains("staticmap?center=35.6895,139.6917&zoom=0&size=2048x2048&markers=color:blue%7Clabel:M%7C35.6895,139.6917", me.main.MapWWW.url);
		// The screen line ends with the byte count of the map the server returned.
		Assert.EndsWith("| map 67 bytes", me.screen);
	}

	[Fact]
	public void GetYourPosShowsThePartnerOnceThePartnerNamedMeWithAdsInTheFreeApp() {
		// Passing true makes this the free app, which the test expects to show ads.
		var me = Located("09011110002", "09033330002", "35.6895 139.6917", true);
		// The partner first names another number, so GetYourPos must not find its position yet.
		var partner = Located("09033330002", "09099999999", "34.6937 135.5023");
		string output = StartTests.Output(() => StartTests.Play(me, "GetYourPos"));
		Assert.Contains("nizainar_get.php", me.main.MapWWW.url);
		Assert.DoesNotContain("UpdateTime", me.screen);
		Assert.Contains("Mobclix: mediumBanner at top", output);
		Assert.True(me.main.Advertisement_Zenvira.active ^ me.main.Advertisement_garlefen.active);

		// Once the partner names me and pushes again, the server hands its position back.
		StartTests.Play(partner, "SetLoverNumber 09011110002", "SetMyPos");
		StartTests.Play(me, "GetYourPos");
		Assert.Matches(@"UpdateTime \| time \d{4}-\d\d-\d\d \d\d:\d\d:\d\d \|", me.screen);
		Assert.Contains("center=34.6937,135.5023&zoom=0&size=2048x2048&markers=color:red%7Clabel:Y%7C34.6937,135.5023", me.main.MapWWW.url);

		StartTests.Play(me, "GetYourPos", "ZoomIn");
		Assert.Contains("UpdateTime", me.screen);
		Assert.Contains("&zoom=1&", me.main.MapWWW.url);

		// About 20 seconds on, the test expects the small banner and both ad panels hidden.
		output = StartTests.Output(() => StartTests.Play(me, "wait 20.5"));
		Assert.Contains("Mobclix: smallBanner at bottom", output);
		Assert.False(me.main.Advertisement_Zenvira.active || me.main.Advertisement_garlefen.active);
	}

	[Fact]
	public void ZoomStaysWithin0And21AndReloadsTheMapShown() {
		var me = Located("09011110003", "09033330003", "35.6895 139.6917");
		StartTests.Play(me, "ZoomOut");
		Assert.Equal(0, me.main.zoomlevel);
		// Twenty-two presses from 0 would reach 22, so 21 shows that the upper limit holds.
		StartTests.Play(me, Enumerable.Repeat("ZoomIn", 22).ToArray());
		Assert.Equal(21, me.main.zoomlevel);
		Assert.Contains("&zoom=21&", me.main.MapWWW.url);
		StartTests.Play(me, "ZoomOut");
		Assert.Contains("&zoom=20&", me.main.MapWWW.url);
	}

	[Fact]
	public void TheMapTypesReloadTheMapShown() {
		var me = Located("09011110004", "09033330004", "35.6895 139.6917");
		StartTests.Play(me, "MapType_GoogleNormal");
		Assert.Contains("maptype=roadmap", me.main.MapWWW.url);
		StartTests.Play(me, "MapType_OpenStreet");
		Assert.StartsWith("http://staticmap.openstreetmap.de/staticmap.php?center=35.6895,139.6917&zoom=0", me.main.MapWWW.url);
		StartTests.Play(me, "MapType_GoogleSatelite");
		Assert.Contains("maptype=satellite", me.main.MapWWW.url);
	}
}
