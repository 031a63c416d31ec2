/*
 * Draws charts into textures shown on this object's renderer and places TextMesh labels around it.
 * Start creates two textures of resolutionW by resolutionH, a backdrop and a front layer. It binds
 * both to a new material built from the shader, together with the near and far tints. Drawing
 * calls write to whichever texture is current, chosen by Back or Front, using coordinates given as
 * 0..1 fractions of the texture size. Pixel changes are uploaded only by Apply, which Back and
 * Front run before switching, so a caller finishes with Apply. Labels are child objects positioned
 * as if the object spans -0.5..0.5 on x and y.
 */
using UnityEngine;

public class Chart : MonoBehaviour {

	// parameters

	public int materialIndex;
	public Shader shader;
	
	public Color backdropColor;
	public Color nearTint;
	public Color farTint;
	
	/// <summary>
	/// Pixel size of both textures; every drawing call scales its 0..1 coordinates by tex's size.
	/// </summary>
	public int resolutionW;
	public int resolutionH;
	public FilterMode filterMode;
	
	public Font textFont;
	
	/// <summary>
	/// When set, each plotted point also paints its four direct neighbours, giving lines about
	/// three pixels wide.
	/// </summary>
	public bool thickLines;
		
	// implementation
	
	private Material mat;
	
	private Texture2D back;
	private Texture2D tex;
	/// <summary>
	/// Texture the drawing methods write to; it stays null until Back or Front runs, so one of them
	/// must be called before any drawing.
	/// </summary>
	private Texture2D current;
	
	private Vector3 fontScale;
	
	void Start () 
	{
		back = new Texture2D(resolutionW,resolutionH);
		back.wrapMode = TextureWrapMode.Clamp;
		back.filterMode = filterMode;
		
		tex = new Texture2D(resolutionW,resolutionH);
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = filterMode;
		
		mat = new Material(shader);
		
		mat.SetTexture("_MainTex", tex);
		mat.SetTexture("_Backdrop", back);
		
		mat.SetColor("_FrontTintNear",nearTint);
		mat.SetColor("_FrontTintFar",farTint);
		
		this.GetComponent<Renderer>().material = mat;

		// Swaps the object's x and y scales and shrinks them a hundredfold, e.g. localScale (4, 2,
		// 1) gives (0.02, 0.04, 0.01).
		fontScale = new Vector3(transform.localScale.y,transform.localScale.x,1);
		fontScale *= 0.01f;
	}
	
	/// <summary>
	/// Uploads pending pixel changes of the current layer and shows the renderer; it does nothing
	/// before a layer is chosen.
	/// </summary>
	public void Apply()
	{
		if ( null != current ) 
		{
			current.Apply ();
			GetComponent<Renderer>().enabled = true;
		}
	}
	
	public void Back()
	{
		Apply();
		current = back;
	}
	
	public void Front()
	{
		Apply();
		current = tex;
	}
	
	/// <summary>
	/// Paints the backdrop fully in c and wipes the front layer to transparent, leaving the front
	/// layer current with its pixels not yet applied.
	/// </summary>
	public void Clear(Color c)
	{
		Back();
		FillRect(0, 0, 1, 1, c);
		Front ();
		FillRect(0,0,1,1, Color.clear);
	}
	
	public void DrawPoint ( float px, float py, Color c )
	{
		// Rounds fractions to pixels, e.g. px 0.5 on a 256-wide texture gives x 128; tex's size is
		// used even when the backdrop is current, since both share one size.
		int x = Mathf.RoundToInt(tex.width * px);
		int y = Mathf.RoundToInt(tex.height * py);
		
		current.SetPixel(x, y, c);
		if ( thickLines )
		{
			if ( x > 0 ) current.SetPixel ( x-1, y, c );
			if ( x < tex.width-1) current.SetPixel ( x+1, y, c );
			if ( y > 0 ) current.SetPixel ( x, y-1, c );
			if ( y < tex.height-1) current.SetPixel ( x, y+1, c );
		}
	}
	
	public void DrawLine (float sx, float sy, float fx, float fy, Color c)
	{
		// Steps t by 1/(width+height), so a 256 by 256 texture plots about 513 points whatever the
		// line length, more than any line spans in pixels.
		float t = 0;
		while ( t <= 1 )
		{
			DrawPoint( Mathf.Lerp(sx, fx, t), Mathf.Lerp(sy, fy, t), c );
			t += 1f  / ((float)(tex.width+tex.height));
		}
	}
	
	public void DrawLine ( Vector2 s, Vector2 f, Color c )
	{
		DrawLine(s.x, s.y, f.x, f.y, c);
	}
	
	public void DrawLine ( Vector2 s, Vector2 f, Color c1, Color c2 )
	{
		DrawLine(s.x, s.y, f.x, f.y, c1, c2);
	}
	
	public void DrawLine (float sx, float sy, float fx, float fy, Color c1, Color c2)
	{
		// Colour blends from c1 to c2 along the line; this overload steps by 1/width, e.g. about
		// 257 points on a 256-wide texture.
		float t = 0;
		while ( t <= 1 )
		{
			DrawPoint( Mathf.Lerp(sx, fx, t), Mathf.Lerp(sy, fy, t), Color.Lerp(c1, c2, t) );
			t += 1f / tex.width;
		}
	}
	
	public void DrawRect ( float sx, float sy, float fx, float fy, Color c ) 
	{
		DrawLine ( sx, sy, sx, fy, c);
		DrawLine ( sx, fy, fx, fy, c);
		DrawLine ( fx, fy, fx, sy, c);
		DrawLine ( fx, sy, sx, sy, c);
	}
	
	public void FillRect ( float sx, float sy, float fx, float fy, Color c ) 
	{
		// The corner is rounded and the size rounded up, e.g. 0.25..0.5 on a 100-wide texture
		// covers columns 25 through 49; the block is read, overwritten with c and written back.
		int low_x = Mathf.RoundToInt(tex.width * sx);
		int low_y = Mathf.RoundToInt(tex.height * sy);
		int width = Mathf.CeilToInt (tex.width * (fx-sx));
		int height = Mathf.CeilToInt(tex.height * (fy-sy));
              
		Color[] area = current.GetPixels(low_x, low_y, width, height);
		for ( int i = 0; i < area.Length; ++i ) area[i] = c;
		current.SetPixels(low_x, low_y, width, height, area);
	}

	public void OutlineRect ( float sx, float sy, float fx, float fy, Color line, Color fill) 
	{	
		// Filling first keeps the outline visible on top of the fill.
		FillRect (sx, sy, fx, fy, fill);
		DrawRect(sx, sy, fx, fy, line);
	}
	
	public void DrawGrid ( int stepsx, int stepsy, Color c )
	{
		// Lines fall at multiples of 1/steps from 0 through 1 inclusive, e.g. 4 steps put lines at
		// 0, 0.25, 0.5, 0.75 and 1; sanity stops drawing after about 1000 lines in total.
		float xdelta = 1f / stepsx;
		float ydelta = 1f / stepsy;
		int sanity = 1000;
   
		for ( float x = 0; x <= 1f; x += xdelta )
		{
			DrawLine ( x, 0, x, 1, c );
			
			if ( --sanity < 0 ) return;
		}
		
		for ( float y = 0; y <= 1f; y += ydelta )	
		{
			DrawLine ( 0, y, 1, y, c );
			if ( --sanity < 0 ) return;
		}
	}
	
	public void DrawGrid ( int stepsx, int stepsy, Color near, Color far )
	{
		float xdelta = 1f / stepsx;
		float ydelta = 1f / stepsy;
		int sanity = 1000;
		
		for ( float x = 0; x <= 1f; x += xdelta )
		{
			// Each line starts at a colour blended from near to far by its position and fades to
			// far at its other end.
			DrawLine ( x, 0, x, 1, Color.Lerp(near, far, x), far );
			if ( --sanity < 0 ) return;
		}
		
		for ( float y = 0; y <= 1f; y += ydelta )	
		{
			DrawLine ( 0, y, 1, y, Color.Lerp(near, far, y), far );
			if ( --sanity < 0 ) return;
		}
	}
	
	public void DrawLineChartV ( float[] values ) 
	{
		DrawLineChartV ( values, null, null, 0 );
	}
	
	public void DrawLineChartV ( float[] values, string[] labels ) 
	{
		DrawLineChartV ( values, labels, null, 0 );
	}
	
	public void DrawLineChartV ( float[] values, string[] labels, string caption ) 
	{
		DrawLineChartV ( values, labels, caption, 0 );
	}

	public void DrawLineChartV ( float[] values, string[] labels, string caption, float valueDisplay ) 
	{
		// Each of n values sits in the middle of an equal slot of width 1/n, e.g. 4 values give x
		// at 0.125, 0.375, 0.625 and 0.875; a nonzero valueDisplay multiplies each value for a
		// rounded label above it.
		float slot = 1f / values.Length;
		float barWidth = 0.5f * slot;
		
		float center = 0;
		
		int index = -1;
		Vector2[] points = new Vector2[values.Length];
		while ( ++index < values.Length )
		{				
			float cx = center + barWidth;
			float cy = values[index];
			points[index] = new Vector2(cx, cy);
			
			if ( null != labels ) CreateLabelBottom(labels[index], center + barWidth);
			if ( 0 != valueDisplay ) CreateLabelTop ( Mathf.RoundToInt(values[index] * valueDisplay).ToString(), center + barWidth);
	
			center += barWidth + barWidth;
		}
		
		if ( null != caption ) CreateYAxisCaption ( caption );
		
		DrawLineChart ( points );
	}
	
	/// <summary>
	/// Joins points in order with white segments; the first segment runs from points[0] to itself.
	/// </summary>
	public void DrawLineChart ( Vector2[] points ) 
	{
		if ( points.Length <= 0 ) return;
		points = MaybeScalePoints ( points );
		
		Vector2 last = points[0];
		foreach ( Vector2 next in points )
		{
			DrawLine(last, next, Color.white );
			last = next;
		}
	}
	
	public void DrawBarChartV ( float[] values ) 
	{
		DrawBarChartV ( values, null, null, 0 );
	}
	
	public void DrawBarChartV ( float[] values, string[] labels ) 
	{
		DrawBarChartV ( values, labels, null, 0 );
	}
	
	public void DrawBarChartV ( float[] values, string[] labels, string caption ) 
	{
		DrawBarChartV ( values, labels, caption, 0 );
	}
	
	public void DrawBarChartV ( float[] values, string caption ) 
	{
		DrawBarChartV ( values, null, caption, 0 );
	}
	
	public void DrawBarChartV ( float[] values, string[] labels, string caption, float valueDisplay ) 
	{
		// Each 1/n slot holds a bar 75% wide with the 25% gap split around it, e.g. 4 values give
		// a first bar from 0.03125 to 0.21875 and a next bar starting at 0.28125, each as tall as
		// its value, outlined white on gray.
		float slot = 1f / values.Length;
		float barWidth = 0.75f * slot;
		float offsetWidth = 0.25f * slot;
		
		float center = 0.5f * offsetWidth;
		
		int index = -1;
		while ( ++index < values.Length )
		{				
			float ll_x = center;
			float ll_y = 0;
			float ur_x = ll_x + barWidth;
			float ur_y = values[index];
			
			OutlineRect ( ll_x, ll_y, ur_x, ur_y, Color.white, Color.gray );
			
			if ( null != labels ) CreateLabelBottom(labels[index], ll_x + barWidth * 0.5f);
			if ( 0 != valueDisplay ) CreateLabelTop ( Mathf.RoundToInt(values[index] * valueDisplay).ToString(), ll_x + barWidth * 0.5f);
	
			center += barWidth + offsetWidth;
		}
		
		if ( null != caption ) CreateYAxisCaption ( caption );
	}
	
	public void DrawBarChartH ( float[] values ) 
	{
		DrawBarChartH ( values, null, null, 0 );
	}
	
	public void DrawBarChartH ( float[] values, string[] labels ) 
	{
		DrawBarChartH ( values, labels, null, 0 );
	}
	
	public void DrawBarChartH ( float[] values, string[] labels, string caption ) 
	{
		DrawBarChartH ( values, labels, caption, 0 );
	}
	
	public void DrawBarChartH ( float[] values, string caption ) 
	{
		DrawBarChartH ( values, null, caption, 0 );
	}
	
	public void DrawBarChartH ( float[] values, string[] labels, string caption, float valueDisplay ) 
	{
		// Same layout as DrawBarChartV with the axes swapped: bars grow rightward from x 0, with
		// labels on the left and values on the right.
		float slot = 1f / values.Length;
		float barWidth = 0.75f * slot;
		float offsetWidth = 0.25f * slot;
		
		float center = 0.5f * offsetWidth;
		
		int index = -1;
		while ( ++index < values.Length )
		{				
			float ll_x = 0;
			float ll_y = center;
			float ur_x = values[index];
			float ur_y = ll_y + barWidth;
			
			OutlineRect ( ll_x, ll_y, ur_x, ur_y, Color.white, Color.gray );
			
			if ( null != labels ) CreateLabelLeft(labels[index], ll_y + barWidth * 0.5f);
			if ( 0 != valueDisplay ) CreateLabelRight ( Mathf.RoundToInt(values[index] * valueDisplay).ToString(), ll_y + barWidth * 0.5f);
	
			center += barWidth + offsetWidth;
		}
		
		if ( null != caption ) CreateXAxisCaption ( caption );
	}

	/// <summary>
	/// Divides x or y by its maximum only when that maximum exceeds 1, so data already in 0..1 is
	/// untouched, e.g. y values 2 and 4 become 0.5 and 1; the array passed in is changed in place.
	/// </summary>
	Vector2[] MaybeScalePoints ( Vector2[] points ) 
	{
		float max_x = 0;
		float max_y = 0;
		foreach ( Vector2 point in points )
		{
			max_x = Mathf.Max(max_x,point.x);
			max_y = Mathf.Max(max_y,point.y);
		}
                
                //Check for > 1 in values
                
		if ( max_x > 1f )
		{
			max_x = 1f / max_x;
			for ( int i = 0; i < points.Length; ++i ) points[i].Set( points[i].x * max_x, points[i].y );
		}
                
		if ( max_y > 1f )
		{
			max_y = 1f / max_y;
			for ( int i = 0; i < points.Length; ++i ) points[i].Set( points[i].x, points[i].y * max_y );
		}
		
		return points;
	}

	TextMesh CreateText ( string t )
	{
		// Makes an unnamed child object whose TextMesh uses textFont and its material; callers
		// then set position, scale, alignment and rotation.
		GameObject theText = new GameObject();
		
		theText.AddComponent<TextMesh>();
		
		theText.transform.localScale = Vector3.one;
		theText.transform.parent = this.transform;
		
		TextMesh tm = theText.GetComponent<TextMesh>();
		tm.font = textFont;
		theText.GetComponent<Renderer>().material = textFont.material;
		tm.text = t;
		
		return tm;
	}
	
	public void CreateTitle(string t)
	{
		TextMesh theText = this.CreateText(t);
		
		// The title sits just above the top edge at twice the caption scale.
		theText.transform.localPosition = new Vector3(0, 0.5f + 0.06f, 0);	
		theText.transform.localScale = fontScale	* 0.2f;
		theText.alignment = TextAlignment.Center;
		theText.anchor = TextAnchor.LowerCenter;
		
		theText.transform.localRotation = Quaternion.identity; 
	}
	
	public void CreateXAxisCaption(string t)
	{
		CreateXAxisCaption(t, false);
	}
	
	public void CreateXAxisCaption(string t, bool push)
	{
		TextMesh theText = this.CreateText(t);
		
		// push moves the caption further down, clear of the bottom labels.
		theText.transform.localPosition = new Vector3(0, push?-0.5f-0.06f:-0.5f-0.01f, 0);	
		theText.transform.localScale = fontScale	* 0.1f;
		theText.alignment = TextAlignment.Center;
		theText.anchor = TextAnchor.UpperCenter;
		
		theText.transform.localRotation = Quaternion.identity; 	
	}
	
	public void CreateYAxisCaption(string t)
	{
		CreateYAxisCaption(t, false);
	}
	
	public void CreateYAxisCaption(string t, bool push)
	{
		TextMesh theText = this.CreateText(t);
		
		theText.transform.localPosition = new Vector3(push?-0.5f-0.06f:-0.5f-0.01f, 0, 0);	
		// The Y caption is turned 90 degrees, so its scale's x and y are swapped to keep the same
		// proportions as unrotated text.
		theText.transform.localRotation = Quaternion.Euler(0,0,90); 
		
		Vector3 scale = fontScale * 0.1f;
		scale.Set(scale.y, scale.x, scale.z);
		
		theText.transform.localScale = scale;
		theText.alignment = TextAlignment.Center;
		theText.anchor = TextAnchor.LowerCenter;
	}
	
	public void CreateLabelLeft(string t, float y)
	{
		TextMesh theText = this.CreateText(t);
		// Label positions arrive as 0..1 chart fractions and are shifted by 0.5 into the object's
		// -0.5..0.5 local range.
		y -= 0.5f;
		
		theText.transform.localPosition = new Vector3(-0.5f-0.01f, y, 0);	
		theText.transform.localScale = fontScale	* 0.05f;
		theText.alignment = TextAlignment.Right;
		theText.anchor = TextAnchor.MiddleRight;
		
		theText.transform.localRotation = Quaternion.identity; 	
	}
	
	public void CreateLabelBottom(string t, float x)
	{
		TextMesh theText = this.CreateText(t);
		x -= 0.5f;
				
		theText.transform.localPosition = new Vector3(x, -0.5f-0.01f, 0);	
		theText.transform.localScale = fontScale	* 0.05f;
		theText.alignment = TextAlignment.Center;
		theText.anchor = TextAnchor.UpperCenter;
		
		theText.transform.localRotation = Quaternion.identity; 	
	}
	
	public void CreateLabelRight(string t, float y)
	{
		TextMesh theText = this.CreateText(t);
		y -= 0.5f;
		
		theText.transform.localPosition = new Vector3(0.5f+0.01f, y, 0);	
		theText.transform.localScale = fontScale	* 0.05f;
		theText.alignment = TextAlignment.Left;
		theText.anchor = TextAnchor.MiddleLeft;
		
		theText.transform.localRotation = Quaternion.identity; 	
	}
	
	public void CreateLabelTop(string t, float x)
	{
		TextMesh theText = this.CreateText(t);
		x -= 0.5f;
				
		theText.transform.localPosition = new Vector3(x, 0.5f+0.01f, 0);	
		theText.transform.localScale = fontScale	* 0.05f;
		theText.alignment = TextAlignment.Center;
		theText.anchor = TextAnchor.LowerCenter;
		
		theText.transform.localRotation = Quaternion.identity; 	
	}
	
	public void DrawYMinMax(string min, string max)
	{
		// Places the min label at the bottom and the max label at the top of the right edge.
		CreateLabelRight(min, 0);
		CreateLabelRight(max, 1);
	}
	
	public void DrawXMinMax(string min, string max)
	{
		// Places the min label at the left end and the max label at the right end below the chart.
		CreateLabelBottom(min, 0);
		CreateLabelBottom(max, 1);
	}
}
