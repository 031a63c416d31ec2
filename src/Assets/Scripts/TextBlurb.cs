using UnityEngine;

public class TextBlurb : MonoBehaviour {
	
	// '#' in the text starts a new line
	public void SetText(string t) {
		// A null string shows empty text instead of throwing.
		if( t == null ) {
			t = string.Empty;
		}
		GetComponentInChildren<TextMesh>().text = t.Replace("#", "\n");
	}
}
