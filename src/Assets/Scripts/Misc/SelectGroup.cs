/*
 * Lays out named child nodes as a vertical menu and moves a highlight cursor between rows with the
 * controller, the arrow or W/S keys, or mouse clicks. Update waits one frame, then SetupKids
 * orders and places the rows. On each frame after that it repositions the rows and cursor and
 * tints them with colours prepared by SetAlpha. Input is read only once SetAlpha has activated the
 * group and the cursor animation has ended. Clicking the already selected row sends its token to
 * the main camera's IconListener; tokens is indexed in parallel with nodeNames.
 */
using UnityEngine;

public class SelectGroup : MonoBehaviour {
	
	public float lineOffset;
	public float lineHeight;
	public float cursorOffset;
	public Color baseColor;
	public Color highlightColor;
	public Color dimColor;
	public GameObject cursorPrefab;
	public string[] nodeNames;
	public string[] tokens;

	int total;
	float cursor;
	float cursorTarget;
	float oldCursor;
	
	Transform[] kids;
	/// <summary>
	/// Number of non-Dummy rows; they come first in kids, and the arrow keys can't move the cursor
	/// past them.
	/// </summary>
	int validKids;
	bool activated;	
	GameObject cursorNode;
	Ray ray;
	RaycastHit hit;
	float prepare;
	
	Vector3 vec3 = Vector3.zero;
	Color col = Color.clear;
	Color high = Color.clear;
	Color dim = Color.clear;
	float controlTick = 1;
	
	void Start() {
		ray = new Ray();
		hit = new RaycastHit();
		kids = null;
	}
	
	void Update () {
		
		// The first Update only counts prepare up and returns, so SetupKids runs on the second
		// frame.
		if(kids == null) {
			if(prepare > 0) SetupKids();
			else {
				prepare ++;
				return;
			}
		}
				
		int i = -1;
		float pos;
		while(++i < total) {
			pos = transform.localPosition.y + lineOffset - lineHeight * i;
			vec3.Set(0.0f, pos, 0.0f);
			// A destroyed row is dropped: kids is rebuilt without null entries and the frame ends
			// early.
			if(kids[i] == null) {
				Transform[] temp = kids;
				kids = new Transform[temp.Length - 1];
				i = -1;
				int v = 0;
				while(++i < temp.Length) {
					if(temp[i] != null) {
						kids[v++] = temp[i];
					}
				}
				total = kids.Length;
				print(total);
				return;
			}
			kids[i].localPosition = vec3;
			// cursor is a float, so while it glides between rows it equals no index and no row is
			// highlighted.
			if(i == cursor) {
				UpdateElement(kids[i], high);
			} else { 
				if(kids[i].GetComponent<Collider>() != null && kids[i].GetComponent<Collider>().enabled) UpdateElement(kids[i], col); else UpdateElement(kids[i], dim);
			}
		}
		UpdateElement(cursorNode.transform, col);
		
		pos = transform.localPosition.y + lineOffset - (lineHeight * cursor + cursorOffset);
		vec3.Set(-2, pos, 0);
		cursorNode.transform.localPosition = vec3;
				
		if(controlTick > 0) {
			// 1 - controlTick*5 runs 0→1 over the 0.2 s move; e.g. controlTick 0.1 gives
			// SmoothStep(0,1,0.5) = 0.5, the cursor halfway between rows.
			cursor = Mathf.SmoothStep(oldCursor, cursorTarget, Mathf.SmoothStep(0,1,1-controlTick*5));
			controlTick -= Time.smoothDeltaTime;
		} else if(activated == true) {
			cursor = cursorTarget;
			InControl.InputDevice device = InControl.InputManager.ActiveDevice;
			if(device.Direction.Up || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) {
				oldCursor = cursor;
				cursorTarget = Mathf.Max(0, cursor - 1);
				controlTick = 0.2f;
			} else if(device.Direction.Down || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)) {
				oldCursor = cursor;
				cursorTarget = Mathf.Min(validKids - 1, cursor + 1);
				controlTick = 0.2f;
			}
			
			if(Input.GetMouseButtonDown(0)) {
				ray = Camera.main.ScreenPointToRay(Crosshair.mousePosition);
				Debug.DrawLine(ray.origin, ray.origin + ray.direction*100.0f, Color.green, 1);
				if(Physics.Raycast(ray, out hit, 100.0f)) {
					i = -1;
					while(++i < kids.Length) {
						if(hit.collider == kids[i].GetComponent<Collider>()) {
							if(cursor == i) {
								IconListener listener = Camera.main.GetComponent(typeof(IconListener)) as IconListener;
								listener.ClickIcon(GetToken());
							} else {
								oldCursor = cursor;
								cursorTarget = i;
								controlTick = 0.2f;
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Non-Dummy nodes are placed first in nodeNames order, then Dummy nodes, each one lineHeight
	/// below the last; the cursor node is created only once.
	/// </summary>
	private void SetupKids() {
		Transform[] all = new Transform[nodeNames.Length];
		kids = new Transform[nodeNames.Length];
		int i = -1;
		int v = 0;
		while(++i < all.Length) {
			all[i] = transform.Find(nodeNames[i]);
		}
		i = -1;
		while(++i < all.Length) {
			if(all[i].GetComponent(typeof(Dummy)) == null) {
				vec3 = all[i].localPosition;
				vec3.Set(vec3.x, transform.position.y + lineOffset - lineHeight * v, vec3.z);
				all[i].localPosition = vec3;
				kids[v] = all[i];
				v++;
			}
		}
		validKids = v;
		i = -1;
		while(++i < all.Length) {
			if(all[i].GetComponent(typeof(Dummy)) != null) {
				vec3 = all[i].localPosition;
				vec3.Set(vec3.x, transform.position.y + lineOffset - lineHeight * v, vec3.z);
				all[i].localPosition = vec3;
				kids[v] = all[i];
				v++;
			}
		}
		total = kids.Length;
		
		if(cursorNode == null) {
			cursorNode = Instantiate(cursorPrefab);
			cursorNode.transform.parent = transform;
		}
	}
	
	/// <summary>
	/// Alpha 0 hides the renderer. A text label's single child gets half the alpha, and other
	/// renderers are tinted through _TintColor.
	/// </summary>
	private void UpdateElement(Transform node, Color c) {
		if(node.GetComponent(typeof(TextMesh)) != null) {
			// for group labels
			if(c.a == 0) {
				node.GetComponent<Renderer>().enabled = false;
				if(node.childCount == 1) {
					node.GetChild(0).GetComponent<Renderer>().enabled = false;
				}
			} else {
				node.GetComponent<Renderer>().enabled = true;
				node.GetComponent<Renderer>().GetComponent<TextMesh>().color = c;
				if(node.childCount == 1) {
					c.a *= .5f;
					node.GetChild(0).GetComponent<Renderer>().enabled = true;
					node.GetChild(0).GetComponent<TextMesh>().color = c;	
				}
			}
		} else if(node.GetComponent(typeof(Renderer)) != null) {
			// for graphical icons
			if(c.a == 0) {
				node.GetComponent<Renderer>().enabled = false;
			} else {
				node.GetComponent<Renderer>().enabled = true;
				node.GetComponent<Renderer>().material.SetColor("_TintColor", c);
			}
		}
	}
	
	/// <summary>
	/// Dim alpha is capped at 0.25. Input turns off only at 0 and on at 0.5 or above; in between,
	/// activated keeps its last value.
	/// </summary>
	public void SetAlpha(float a) {
		col = baseColor;
		high = highlightColor;
		dim = dimColor;
		col.a = a;
		high.a = a;
		dim.a = Mathf.Min(0.25f,a);
		if(a == 0) {
			activated = false;
		} else if(a >= 0.5f) {
			activated = true;
		}
	}
			
	/// <summary>
	/// Floors cursor, finds that row's name in nodeNames and returns the token at the same index,
	/// or null if the name is absent.
	/// </summary>
	public string GetToken() {
		string s = kids[Mathf.FloorToInt(cursor)].name;
		int i = -1;
		while(++i < nodeNames.Length) {
			if(nodeNames[i] == s) return tokens[i];
		}
		return null;
	}
}
