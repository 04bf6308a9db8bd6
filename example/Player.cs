// The host's part, which Unity plays on the phone: builds the scene, calls Start(), runs the frames,
// and hands the lines of its input to MainProcess as button presses and device events.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public class Player {
	public MainProcess main;
	public List<GameObject> scene = new List<GameObject>();
	public string screen = "";
	public float waitUntil = 0;

	public Player(bool free, bool noads) {
		Input.location = new LocationService();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		main = new GameObject("MainProcess").AddComponent<MainProcess>();
		main.FreeApp = free;
		main.NoAdFlag = noads;
		string[] hidden = { "GPSError", "NETError", "WaitingImg", "UpdateTime" };
		foreach (var field in typeof(MainProcess).GetFields().Where(f => f.FieldType == typeof(GameObject) && f.DeclaringType == typeof(MainProcess))) {
			var panel = new GameObject(field.Name) { active = !hidden.Contains(field.Name) };
			field.SetValue(main, panel);
			scene.Add(panel);
		}
		main.MapGUIObject.AddComponent<MapTexture>();
		main.WaitingImgTexture.AddComponent<WaitingProgress>();
		main.UpdateTime.AddComponent<UpdateTimeText>();
		main.Start();
	}

	public void Frame() {
		main.Update();
		main.RunCoroutines();
		var map = main.MapGUIObject.GetComponent<MapTexture>().texture;
		string time = main.UpdateTime.active ? main.UpdateTime.GetComponent<UpdateTimeText>().text : "";
		string shown = "screen: " + string.Join(" ", scene.Where(o => o.active).Select(o => o.name)) + " | time " + time + " | map " + (map == null ? 0 : map.bytes.Length) + " bytes";
		if (shown != screen) Console.WriteLine(screen = shown);
	}

	public void Line(string line) {
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		switch (words[0]) {
			case "gps":
				Input.location.Fix(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
				main.gameObject.SendMessage("locationServicesDidUpdate");
				break;
			case "net":
				Application.internetReachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
				break;
			case "wait":
				waitUntil = Time.realtimeSinceStartup + float.Parse(words[1], CultureInfo.InvariantCulture);
				break;
			default:
				main.gameObject.SendMessage(words[0], words.Length > 1 ? words[1] : null);
				break;
		}
	}

	// About 30 frames a second; a line is taken between frames unless a wait runs. At the end of the
	// input, the frames go on until the wait and the coroutines under way are over.
	public void Play(TextReader input) {
		var lines = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = input.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();
		while (!lines.IsCompleted || main.coroutines.Count > 0 || Time.realtimeSinceStartup < waitUntil) {
			if (Time.realtimeSinceStartup >= waitUntil && lines.TryTake(out var line)) Line(line);
			Frame();
			Thread.Sleep(33);
		}
	}

	public static void Main(string[] args) {
		new Player(args.Contains("free"), args.Contains("noads")).Play(Console.In);
	}
}
