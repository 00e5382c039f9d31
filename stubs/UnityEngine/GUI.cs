// Stand-in for the Unity engine: immediate-mode GUI (nothing is drawn; texts go to Engine.GuiTexts).
namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// The rect comes back unchanged because this stub has no dragging (DragWindow is empty),
        /// while Unity returns the window's rect as moved by the user.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Engine.GuiTexts.Add(text);
            func(id);
            return clientRect;
        }

        public static void DragWindow()
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public static class GUILayout
    {
        public static void Label(string text) => Engine.GuiTexts.Add(text);
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public sealed class Event
    {
        public static Event current { get; } = new Event();

        public bool shift => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }
}
