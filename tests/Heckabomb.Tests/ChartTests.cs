using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Chart draws line, bar and grid charts into its 64x32 front texture, with TextMesh labels as children.
public class ChartTests
{
	public ChartTests() { UnityHost.Reset(); }

	static Color Px(Texture2D t, int x, int y) { return t.GetPixels(x, y, 1, 1)[0]; }

	[Fact]
	public void ChartsDrawTheirDataIntoPixelsWithLabels()
	{
		Chart chart = null;
		UnityHost.RegisterScene("Stats", () =>
		{
			GameObject g = new GameObject("Chart");
			// The 4 x 2 scale sets the local frame in which the label positions are checked.
			g.transform.localScale = new Vector3(4f, 2f, 1f);
			g.AddComponent<MeshRenderer>();
			chart = g.AddComponent<Chart>();
			chart.resolutionW = 64;
			chart.resolutionH = 32;
			chart.textFont = new Font();
		});
		UnityHost.LoadScene("Stats");
		UnityHost.Step(0.1f);
		Material mat = chart.GetComponent<Renderer>().sharedMaterial;
		// Clear paints the backdrop; the charts draw onto the front texture.
		Texture2D tex = (Texture2D)mat.GetTexture("_MainTex"), back = (Texture2D)mat.GetTexture("_Backdrop");
		Color blue = new Color(0f, 0f, 1f, 1f), red = new Color(1f, 0f, 0f, 1f);

		// Line chart: points at slot centres (x 8, 24, 40, 56) and value heights; each column's line sits on the interpolation.
		chart.Clear(blue);
		Assert.Equal(blue, Px(back, 10, 10));
		chart.DrawLineChartV(new[] { 0.25f, 1f, 0.5f, 0.75f }, new[] { "A", "B", "C", "D" }, "Kills", 100f);
		// Slots are 64 / 4 = 16 wide, so the centres are 8 + 16k. Heights are value times 32: 0.25
		// gives 8, 1 gives 32.
		float[] px = { 8, 24, 40, 56 }, py = { 8, 32, 16, 24 };
		for (int x = 0; x < 64; x++)
		{
			// The segment is clamped to 0..2. For x 30: k 1, want 32 + (16 - 32) * 6 / 16 = 26.
			int k = Math.Min(2, Math.Max(0, (x - 8) / 16));
			float want = Math.Min(31f, py[k] + (py[k + 1] - py[k]) * (x - px[k]) / 16f);   // 32 clamps to the top row
			int hits = 0;
			for (int y = 0; y < 32; y++)
			{
				if (!Px(tex, x, y).Equals(Color.white)) continue;
				hits++;
				// 1.6 allows for the line's thickness and rounding.
				Assert.InRange(y, want - 1.6f, want + 1.6f);
			}
			// Nothing is drawn left of the first point or right of the last.
			Assert.True(x < 8 || x > 56 ? hits == 0 : hits > 0, "column " + x);
		}
		List<string> texts = new List<string>();
		foreach (Transform t in chart.transform) texts.Add(t.GetComponent<TextMesh>().text);
		// Each category is followed by its value as a percentage; the axis caption comes last.
		Assert.Equal(new[] { "A", "25", "B", "100", "C", "50", "D", "75", "Kills" }, texts);
		Transform labelC = chart.transform.GetChild(4);
		// Label C sits at x 0.625 - 0.5 = 0.125, just below the bottom edge.
		Assert.True(Vector3.Distance(new Vector3(0.125f, -0.51f, 0f), labelC.localPosition) < 1e-5f);   // under its point (0.625 - 0.5)
		Assert.Same(chart.textFont, labelC.GetComponent<TextMesh>().font);
		Assert.Equal(90f, chart.transform.GetChild(8).localEulerAngles.z, 3);   // the y axis caption

		// Line chart points beyond 1 are scaled into the texture.
		chart.Clear(blue);
		chart.DrawLineChart(new[] { new Vector2(0f, 0f), new Vector2(2f, 4f) });
		// (2, 4) scales to the corner (63, 31), so the midpoint (1, 2) lands near (32, 16).
		Assert.Equal(Color.white, Px(tex, 32, 16));
		Assert.Equal(Color.white, Px(tex, 63, 31));
		Assert.Equal(Color.clear, Px(tex, 32, 20));

		// Bar chart: gray bars outlined white, as high as their values, on a clear front.
		chart.Clear(blue);
		chart.DrawBarChartV(new[] { 0.5f, 1f }, "Score");
		// Slots are 32 wide, so the bars centre at 16 and 48. Value 0.5 reaches row 16; value 1 is
		// clamped to row 31.
		int[] centre = { 16, 48 }, top = { 16, 31 };
		for (int b = 0; b < 2; b++)
			for (int y = 0; y < 32; y++)
				Assert.Equal(y == 0 || y == top[b] ? Color.white : y < top[b] ? Color.gray : Color.clear, Px(tex, centre[b], y));
		for (int y = 0; y < 32; y++) Assert.Equal(Color.clear, Px(tex, 32, y));   // the gap between the bars
		// Index 9 is the first label added after the line chart's nine.
		Assert.Equal("Score", chart.transform.GetChild(9).GetComponent<TextMesh>().text);

		// Grids: 4 x 2 cells; one colour, or shaded from near (bottom left) to far.
		chart.Clear(blue);
		chart.DrawGrid(4, 2, red);
		// With 16-pixel cells, x 16 is a vertical grid line; x 8 crosses only the rows 0, 16 and
		// 31.
		for (int y = 0; y < 32; y++) Assert.Equal(red, Px(tex, 16, y));
		for (int y = 0; y < 32; y++) Assert.Equal(y == 0 || y == 16 || y == 31 ? red : Color.clear, Px(tex, 8, y));
		chart.Clear(blue);
		chart.DrawGrid(4, 2, red, blue);
		Assert.Equal(red, Px(tex, 0, 0));
		// Row 16 at x 0 is halfway from near to far, so its shade is the 0.5 lerp.
		Assert.Equal(Color.Lerp(red, blue, 0.5f), Px(tex, 0, 16));
		Assert.Equal(blue, Px(tex, 63, 31));
		Assert.Empty(UnityHost.exceptions);
	}
}
