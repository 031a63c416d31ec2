/// <summary>
/// Callback contract for icon clicks and slider drags, each identified by a string token.
/// </summary>
public interface IconListener {
	void ClickIcon(string token);
	void DragSlider(string token, float value);
}
