// Stand-in for the Unity engine, which no registry serves and which is not rebuilt here:
// only the members this project calls, each doing for its caller what the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public class Component {
		public GameObject gameObject;
	}

	public class MonoBehaviour : Component {
		public List<IEnumerator> coroutines = new List<IEnumerator>();

		/// <summary>
		/// Like Unity, the routine runs at once up to its first yield; one that ends there is never
		/// kept.
		/// </summary>
		public void StartCoroutine_Auto(IEnumerator routine) {
			if (routine.MoveNext()) coroutines.Add(routine);
		}

		// Called by the host once a frame, after Update: resumes each routine whose yielded WWW is done.
		public void RunCoroutines() {
			foreach (var routine in coroutines.ToList()) {
				// Any yielded value other than an unfinished WWW resumes on the next frame in this
				// stub, whereas Unity also waits out objects such as WaitForSeconds.
				if (routine.Current is WWW www && !www.isDone) continue;
				if (!routine.MoveNext()) coroutines.Remove(routine);
			}
		}
	}

	public class GameObject {
		public string name;
		public bool active = true;
		public Transform transform = new Transform();
		public List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
		}

		/// <summary>
		/// Only this object's flag changes in this stub, whereas Unity also sets every child.
		/// </summary>
		public void SetActiveRecursively(bool state) {
			active = state;
		}

		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// A method that no component has is skipped silently in this stub, whereas Unity by
		/// default logs an error when nothing receives the message.
		/// </summary>
		public void SendMessage(string methodName, object value = null) {
			if (!active) return;
			foreach (var component in components) {
				var method = component.GetType().GetMethod(methodName);
				method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
			}
		}
	}

	public class Transform {
		public Vector3 position;
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x; this.y = y; this.z = z;
		}
	}

	public class Texture2D {
		public byte[] bytes;
	}

	public static class PlayerPrefs {
		static string FileName => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt";

		static Dictionary<string, string> Load() {
			if (!File.Exists(FileName)) return new Dictionary<string, string>();
			return File.ReadAllLines(FileName).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
		}

		public static string GetString(string key) => Load().GetValueOrDefault(key, "");
		public static int GetInt(string key) => int.TryParse(GetString(key), out var value) ? value : 0;
		public static void SetInt(string key, int value) => SetString(key, value.ToString());

		public static void SetString(string key, string value) {
			var prefs = Load();
			prefs[key] = value;
			File.WriteAllLines(FileName, prefs.Select(pair => pair.Key + "\t" + pair.Value));
		}
	}

	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public struct LocationInfo {
		public float latitude, longitude;
	}

	public class LocationService {
		bool started, hasFix;
		public LocationInfo lastData;

		public LocationServiceStatus status => !started ? LocationServiceStatus.Stopped : hasFix ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;

		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) {
			started = true;
		}

		// The device's fix, given by the host.
		public void Fix(float latitude, float longitude) {
			lastData = new LocationInfo { latitude = latitude, longitude = longitude };
			hasFix = true;
		}
	}

	public static class Input {
		public static LocationService location = new LocationService();
	}

	public class WWW {
		public string url, error, text;
		public byte[] bytes = new byte[0];
		public float progress;
		public volatile bool isDone;

		public WWW(string url) {
			this.url = url;
			Task.Run(Fetch);
		}

		async Task Fetch() {
			var proxy = Environment.GetEnvironmentVariable("WWW_PROXY");
			try {
				using var client = new HttpClient(new HttpClientHandler { Proxy = proxy == null ? null : new WebProxy(proxy), UseProxy = proxy != null });
				using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				long length = response.Content.Headers.ContentLength ?? 0;
				var stream = await response.Content.ReadAsStreamAsync();
				var received = new MemoryStream();
				var buffer = new byte[8192];
				int count;
				while ((count = await stream.ReadAsync(buffer)) > 0) {
					received.Write(buffer, 0, count);
					if (length > 0) progress = (float)received.Length / length;
				}
				bytes = received.ToArray();
				text = Encoding.UTF8.GetString(bytes);
			} catch (Exception e) {
				error = e.Message;
			}
			progress = 1;
			isDone = true;
		}

		public Texture2D texture => new Texture2D { bytes = bytes };

		public static string EscapeURL(string s) => Uri.EscapeDataString(s);
	}

	public static class Time {
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Random {
		public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application {
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		// No browser here: prints the URL.
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
	}

	public static class iPhoneKeyboard {
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeRight, autorotateToLandscapeLeft;
	}

	public static class AndroidJNI {
		/// <summary>
		/// Empty in this stub; Unity attaches the calling thread to the Java VM.
		/// </summary>
		public static void AttachCurrentThread() {
		}
	}

	// The Java side is not in this repository: prints the call and returns the default value.
	public class AndroidJavaClass {
		string className;

		public AndroidJavaClass(string className) {
			this.className = className;
		}

		public T CallStatic<T>(string methodName, params object[] args) {
			Console.WriteLine(className + "." + methodName + "(" + string.Join(", ", args) + ")");
			return default;
		}
	}
}
