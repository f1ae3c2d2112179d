using UnityEngine;

public partial class ContextCursor {
    /// Colour of the bar's background.
    public Color BackgroundColor = new Color(0f, 0f, 0f, 0.5f);
    /// Colour of the fill while it charges.
    public Color FillColor = Color.white;
    /// Colour the full bar blinks to when it is ready.
    public Color ReadyColor = Color.green;
}
