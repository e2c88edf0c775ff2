// Stand-in for UnityEngine.UI: the components the game's scripts read and write. Nothing is drawn;
// the example's `screen` command prints what they hold.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        private string value = string.Empty;

        /// <summary>Null reads back as empty.</summary>
        public string text
        {
            get { return value; }
            set { this.value = value ?? string.Empty; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
    }

    public class InputField : Selectable
    {
        private string value = string.Empty;

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
        public bool isFocused { get; private set; }

        /// <summary>Null reads back as empty; a change is sent to onValueChanged.</summary>
        public string text
        {
            get { return value; }
            set
            {
                string newValue = value ?? string.Empty;
                if (newValue != this.value)
                {
                    this.value = newValue;
                    onValueChanged.Invoke(newValue);
                }
            }
        }

        public void ActivateInputField()
        {
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            isFocused = false;
        }
    }
}
