// Stand-in for Unity's UI components (not Unity's code): they hold their state; the start
// program's `show` prints them.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
    }

    public class InputField : Behaviour
    {
        public string text = string.Empty;
        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            isFocused = false;
        }
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}
