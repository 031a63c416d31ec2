using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

// The debug and trailer tools, each in a small scene built in code; files land in a temp working directory.
public class ToolsTests : IDisposable
{
	/// <summary>
	/// The working directory and console writer are kept so Dispose can put them back for the tests
	/// that run after this one.
	/// </summary>
	readonly string oldDir = Environment.CurrentDirectory;
	readonly string dir = Path.Combine(Path.GetTempPath(), "heckabomb-tools-" + Guid.NewGuid().ToString("N"));
	readonly TextWriter oldOut = Console.Out;
	readonly StringWriter log = new StringWriter();

	/// <summary>
	/// Each test gets a fresh host and its own temp directory as the working directory, so relative
	/// output paths land there. Console output is captured so the tools' log lines can be asserted.
	/// </summary>
	public ToolsTests()
	{
		UnityHost.Reset();
		Directory.CreateDirectory(dir);
		Environment.CurrentDirectory = dir;
		Console.SetOut(log);
	}

	public void Dispose()
	{
		// The old working directory is restored before the delete, because until then the temp
		// directory is still the current one.
		Console.SetOut(oldOut);
		Environment.CurrentDirectory = oldDir;
		Directory.Delete(dir, true);
	}

	static GameObject Make(string name, Transform parent = null)
	{
		GameObject g = new GameObject(name);
		if (parent != null) g.transform.parent = parent;
		return g;
	}

	/// <summary>
	/// A tap spans exactly one 0.1 s frame, so every tap also advances the scene by one frame.
	/// </summary>
	static void Tap(KeyCode key)
	{
		UnityHost.PressKey(key);
		UnityHost.Step(0.1f);
		UnityHost.ReleaseKey(key);
	}

	// the signed turn from one angle to another, in (-180, 180]
	static float Turn(float from, float to) { float d = (to - from) % 360f; return d > 180f ? d - 360f : d <= -180f ? d + 360f : d; }

	/// <summary>
	/// Big-endian 32-bit read, as PNG stores it: bytes 0, 0, 0, 13 give 13.
	/// </summary>
	static int Be32(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

	// Width and height from the IHDR chunk; when rgb is given, the inflated IDAT rows (filter byte + RGB) are returned there.
	static (int, int) ReadPng(byte[] png, MemoryStream rgb = null)
	{
		Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
		MemoryStream idat = new MemoryStream();
		// A chunk is a 4-byte length, a 4-byte type, the data and a 4-byte CRC, so the next chunk
		// starts 12 + length further on. IDAT chunks are concatenated into one zlib stream.
		for (int i = 8; i < png.Length; i += 12 + Be32(png, i))
			if (png[i + 4] == 'I' && png[i + 5] == 'D' && png[i + 6] == 'A' && png[i + 7] == 'T') idat.Write(png, i + 8, Be32(png, i));
		// Writing left the stream at its end, so it is rewound before inflating.
		if (rgb != null) { idat.Position = 0; new ZLibStream(idat, CompressionMode.Decompress).CopyTo(rgb); }
		// IHDR is the first chunk: 8 signature bytes, then length and type, so width sits at
		// offset 16 and height at 20.
		return (Be32(png, 16), Be32(png, 20));
	}

	[Fact]
	public void CaptureToolsEncodeTheFrameToTheirFiles()
	{
		UnityHost.screenWidth = 64;
		UnityHost.screenHeight = 36;
		UnityHost.dataPath = Path.Combine(dir, "Assets");
		Directory.CreateDirectory("D:/Temp/HDRecording/FrameCap");
		// The level number names the screenshot, giving Level_7.png.
		PlayerPrefs.SetInt("current_level", 7);
		TrackerCamera tracker = null;
		UnityHost.RegisterScene("Staging", () =>
		{
			Make("Player").transform.position = new Vector3(4f, 0f, 2f);
			Make("Main Camera").AddComponent<Camera>();
			Make("Shots").AddComponent<ScreenShot>();
			Make("Staged").AddComponent<StagedPlayer>();
			GameObject cam = Make("TrackerCamera", Make("Pivot").transform);
			cam.AddComponent<Camera>().targetTexture = new RenderTexture(32, 18, 24);
			tracker = cam.AddComponent<TrackerCamera>();
		});
		UnityHost.LoadScene("Staging");

		// ScreenShot: "k" reads the frame at the end of the frame, encodes and writes it on the next one.
		Tap(KeyCode.K);
		string shot = Path.Combine(dir, "Level_7.png");
		Assert.False(File.Exists(shot));
		// The extra frame is when the captured frame gets written.
		UnityHost.Step(0.1f);
		MemoryStream rows = new MemoryStream();
		Assert.Equal((64, 36), ReadPng(File.ReadAllBytes(shot), rows));
		byte[] raw = rows.ToArray();
		// Each row is one filter byte plus 64 * 3 colour bytes, 193 in all; 36 rows give 6948.
		Assert.Equal(36 * (1 + 64 * 3), raw.Length);
		for (int i = 0; i < raw.Length; i++) if (i % (1 + 64 * 3) != 0) Assert.Equal(0, raw[i]);   // the blank (black) frame

		// StagedPlayer: flies forward at 5/s; F1 writes a 3840x2160 PNG to its Windows path (a plain file name here).
		Transform staged = GameObject.Find("Staged").transform;
		Assert.False(File.Exists("D:\\temp\\Sample.png"));
		Tap(KeyCode.F1);
		Assert.Equal((3840, 2160), ReadPng(File.ReadAllBytes("D:\\temp\\Sample.png")));
		// Three frames of 0.1 s at 5/s give z = 1.5.
		Assert.InRange(staged.position.z, 1.49f, 1.51f);   // three frames of 0.1 s so far

		// TrackerCamera: Keypad1 starts a JPG per rendered frame, Keypad2 stops; the pivot follows the player.
		Assert.Equal(new Vector3(4f, 0f, 2f), tracker.transform.parent.position);
		string Cap(int n) { return "D:/Temp/HDRecording/FrameCap/Heckabomb " + n + ".jpg"; }
		Assert.False(File.Exists(Cap(0)));
		Tap(KeyCode.Keypad1);
		UnityHost.Step(0.1f);
		UnityHost.Step(0.1f);
		Tap(KeyCode.Keypad2);
		UnityHost.Step(0.1f);
		// Three frames were saved, numbered 0 to 2.
		Assert.Equal(3, Directory.GetFiles("D:/Temp/HDRecording/FrameCap").Length);
		byte[] jpg = File.ReadAllBytes(Cap(2));
		// A JPEG starts with the FF D8 marker and ends with FF D9.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg[..2]);
		Assert.Equal(new byte[] { 0xFF, 0xD9 }, jpg[^2..]);
		Assert.Contains("RECORD!", log.ToString());
		Assert.Contains("STOP!", log.ToString());
		// a new recording restarts at frame 0 and stops by itself after 100 frames
		Tap(KeyCode.Keypad1);
		// 110 frames is more than the 100-frame limit, so the automatic stop is reached.
		for (int i = 0; i < 110; i++) UnityHost.Step(0.1f);
		// Names 0 to 2 are overwritten by the restart, so the directory holds 100 files, not 103.
		Assert.Equal(100, Directory.GetFiles("D:/Temp/HDRecording/FrameCap").Length);
		Assert.True(File.Exists(Cap(99)));
		Assert.Contains("AUTO STOP!", log.ToString());
		Assert.Empty(UnityHost.exceptions);
	}

	[Fact]
	public void FrameCounterLogsSmoothAverageMaxAndSampleEvery500Frames()
	{
		Make("Counter").AddComponent<FrameCounter>();
		// 499 frames, with the one slow frame at index 9, inside the 20 durations the first log
		// lists.
		for (int i = 0; i < 499; i++) UnityHost.Step(i == 9 ? 0.1f : 0.02f);
		Assert.DoesNotContain("SMOOTH:", log.ToString());
		// The 500th frame triggers the first log.
		UnityHost.Step(0.02f);
		for (int i = 0; i < 500; i++) UnityHost.Step(0.02f);
		string[] lines = Array.FindAll(log.ToString().Split('\n'), l => l.StartsWith("SMOOTH:"));
		Assert.Equal(2, lines.Length);
		float Field(string line, string key)
		{
			string rest = line.Substring(line.IndexOf(key) + key.Length).TrimStart();
			// A value runs from after its key to the next space.
			return float.Parse(rest.Substring(0, rest.IndexOf(' ')));
		}
		// 9.98 + 0.1 = 10.08; divided by 500 this gives 0.02016.
		Assert.InRange(Field(lines[0], "AVERAGE:"), 0.02015f, 0.02017f);   // (499 * 0.02 + 0.1) / 500
		Assert.Equal(0.1f, Field(lines[0], "MAX:"));
		Assert.Equal(20, lines[0].Split(" , ").Length - 1);                 // the first 20 durations
		Assert.Equal(0.02f, Field(lines[1], "MAX:"));                         // the max starts over after each log
		Assert.InRange(Field(lines[1], "AVERAGE:"), 0.01999f, 0.02001f);
	}

	[Fact]
	public void StagingTogglesRotationsRingAndBillboards()
	{
		Material rock = new Material((Shader)null) { name = "Rock" };
		GameObject[] prefabs = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			prefabs[i] = UnityHost.CreatePrefab("Asteroid" + i);
			Make("Mesh", prefabs[i].transform).AddComponent<MeshRenderer>();
		}
		UnityHost.RegisterScene("Staging", () =>
		{
			Make("Main Camera").transform.position = new Vector3(0f, 0f, -10f);
			GameObject toggle = Make("Toggle");
			toggle.AddComponent<MeshRenderer>();
			toggle.AddComponent<StagingRendererToggle>();
			GameObject logo = Make("Logo");
			foreach (string n in new[] { "Title", "TitleRing1", "TitleRing2", "TitleRing3" }) Make(n, logo.transform).AddComponent<MeshRenderer>();
			Transform spars = Make("Spars", logo.transform).transform;
			for (int i = 0; i < 4; i++) Make("Spar" + i, spars).AddComponent<MeshRenderer>();
			logo.AddComponent<StagingLogo>();
			StagedAsteroidRing ring = Make("Ring").AddComponent<StagedAsteroidRing>();
			ring.prefabs = prefabs;
			ring.replacementMaterial = rock;
			Make("Spinner").AddComponent<ContinuousRotate>().baseSpeed = 1f;
			Make("Quad").transform.position = new Vector3(3f, 0f, 0f);
			GameObject.Find("Quad").AddComponent<BillboardQuad>();
			GameObject back = Make("BackQuad");
			back.transform.position = new Vector3(-3f, 4f, 0f);
			back.AddComponent<BillboardQuad>().inverse = true;
		});
		UnityHost.LoadScene("Staging");
		// One frame first so the components have started before any key is tapped.
		UnityHost.Step(0.1f);

		// StagingRendererToggle: Space flips the renderer each press.
		Renderer toggled = GameObject.Find("Toggle").GetComponent<Renderer>();
		Tap(KeyCode.Space);
		Assert.False(toggled.enabled);
		Tap(KeyCode.Space);
		Assert.True(toggled.enabled);

		// StagingLogo: always fully shown; rings turn at 1.3, -2.7 and 3.1 deg/s; spars start spread evenly at 0.6 of their size.
		Transform logo = GameObject.Find("Logo").transform;
		Assert.Equal(1f, logo.Find("Title").GetComponent<Renderer>().material.GetFloat("_Alpha"));
		Assert.Equal(0.375f, logo.Find("TitleRing2").GetComponent<Renderer>().material.GetColor("_TintColor").a, 4);
		Transform spar = logo.Find("Spars").GetChild(1);
		// The second of four evenly spread spars sits near 90 degrees.
		Assert.InRange(Turn(90f, spar.localEulerAngles.z), -20f, 20f);
		Assert.InRange(spar.localScale.x, 3.5f, 4.5f);
		float[] before = new float[3];
		for (int i = 0; i < 3; i++) before[i] = logo.Find("TitleRing" + (i + 1)).localEulerAngles.z;
		for (int i = 0; i < 10; i++) UnityHost.Step(0.1f);
		float[] rate = { 1.3f, -2.7f, 3.1f };
		// Ten frames of 0.1 s make one second, so each ring's turn equals its rate. Turn absorbs
		// the wrap at 360.
		for (int i = 0; i < 3; i++) Assert.Equal(rate[i], Turn(before[i], logo.Find("TitleRing" + (i + 1)).localEulerAngles.z), 2);

		// StagedAsteroidRing: 90 tumbling asteroids in the replacement material around the ring, which turns 0.5 deg/s.
		Transform ring = GameObject.Find("Ring").transform;
		Assert.Equal(90, ring.childCount);
		foreach (Transform a in ring)
		{
			Assert.NotNull(a.GetComponent<TumbleRandomly>());
			Assert.Same(rock, a.GetComponentInChildren<MeshRenderer>().sharedMaterial);
			// The radius is taken in the xz plane. Height is checked separately.
			float r = (float)Math.Sqrt(a.localPosition.x * a.localPosition.x + a.localPosition.z * a.localPosition.z);
			Assert.InRange(r, 0.669f, 1.001f);
			Assert.InRange(a.localPosition.y, -1f, 1f);
		}
		// 1 + 2 taps + 10 = 13 frames, 1.3 s at 0.5 deg/s = 0.65.
		Assert.Equal(0.65f, ring.localEulerAngles.y, 3);   // 13 frames of 0.1 s

		// ContinuousRotate: rolls on z at about 10 deg/s per unit of speed, and once in 3 to 6 s twirls 360 on y for a second.
		Transform spinner = GameObject.Find("Spinner").transform;
		Assert.InRange(spinner.localEulerAngles.z, 14f, 22f);
		Assert.Equal(0f, Turn(0f, spinner.localEulerAngles.y), 3);
		bool twirled = false, settled = false;   // the twirl ends where it began
		// 60 frames cover 6 s, enough to reach a twirl starting anywhere in the 3 to 6 s window.
		for (int i = 0; i < 60; i++)
		{
			UnityHost.Step(0.1f);
			float y = Math.Abs(Turn(0f, spinner.localEulerAngles.y));
			twirled |= y > 10f;
			// Settling only counts once a twirl has been seen, so the untouched start does not
			// pass.
			settled |= twirled && y < 0.01f;
		}
		Assert.True(settled);

		// BillboardQuad faces the camera (inverse: away), and finds a new "Main Camera" when the old one is gone.
		Transform quad = GameObject.Find("Quad").transform, back = GameObject.Find("BackQuad").transform;
		Assert.True(Vector3.Distance((new Vector3(0f, 0f, -10f) - quad.position).normalized, quad.forward) < 1e-3f);
		Assert.True(Vector3.Distance((back.position - new Vector3(0f, 0f, -10f)).normalized, back.forward) < 1e-3f);
		UnityEngine.Object.Destroy(GameObject.Find("Main Camera"));
		Make("Main Camera").transform.position = new Vector3(3f, 10f, 0f);
		UnityHost.Step(0.1f);
		UnityHost.Step(0.1f);
		// The new camera is straight above the quad (3, 10, 0) over (3, 0, 0), so facing it means
		// facing up.
		Assert.True(Vector3.Distance(Vector3.up, quad.forward) < 1e-3f);
		Assert.Empty(UnityHost.exceptions);
	}
}
