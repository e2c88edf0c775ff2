using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A player's taps and typing, one command a line, and what the screen shows:
/// click Component.Method [argument], type TEXT, wait SECONDS, screen, push SENDER.
/// </summary>
public static class Player
{
    public const float FrameStep = 0.02f;

    private static bool sceneLoaded;

    /// <summary>The game as it starts: the server's public games open, then the main menu loads.</summary>
    public static void Start()
    {
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => sceneLoaded = true;
        Engine.Invoke(GameServer.OpenPublicGames);
        Act(() => SceneManager.LoadScene(Scenes.MainMenu));
    }

    /// <summary>Runs what the player does; a scene it loads shows its first frame before the next tap.</summary>
    static void Act(Action action)
    {
        Engine.Invoke(action);
        if (sceneLoaded)
        {
            sceneLoaded = false;
            Engine.Step(FrameStep);
        }
    }

    /// <summary>Runs one command; returns what it prints, if anything.</summary>
    public static string Execute(string line)
    {
        string trimmed = line.Trim();
        int space = trimmed.IndexOf(' ');
        string command = space < 0 ? trimmed : trimmed.Substring(0, space);
        string rest = space < 0 ? string.Empty : trimmed.Substring(space + 1);
        switch (command)
        {
            case "":
                return null;
            case "click":
                int split = rest.IndexOf(' ');
                return Click(split < 0 ? rest : rest.Substring(0, split), split < 0 ? string.Empty : rest.Substring(split + 1));
            case "type":
                return Type(rest);
            case "wait":
                float seconds;
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return "wait takes a number of seconds\n";
                }
                Engine.Run(seconds, FrameStep);
                return null;
            case "screen":
                return Screen();
            case "push":
                Engine.Invoke(() => FirebaseMessaging.Send(new FirebaseMessage { From = rest }));
                return null;
            default:
                return "unknown command: " + command + " (click, type, wait, screen, push)\n";
        }
    }

    /// <summary>Calls a public method of an active component, as a button's onClick does.</summary>
    public static string Click(string target, string argument)
    {
        string[] parts = target.Split('.');
        MonoBehaviour component = parts.Length != 2 ? null : Active<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == parts[0]);
        if (component == null)
        {
            return "no active component " + target + "\n";
        }
        MethodInfo method = component.GetType().GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public);
        if (method == null || method.GetParameters().Length > 1)
        {
            return "no method " + target + " to click\n";
        }
        object[] arguments = method.GetParameters().Length == 0 ? new object[0] : new object[] { argument };
        Act(() =>
        {
            try
            {
                method.Invoke(component, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        });
        return null;
    }

    /// <summary>Puts the text into the active input field, which sends it to its listeners.</summary>
    public static string Type(string text)
    {
        InputField field = Active<InputField>().FirstOrDefault();
        if (field == null)
        {
            return "no input field is shown\n";
        }
        Act(() => field.text = text);
        return null;
    }

    static T[] Active<T>()
    {
        return Engine.Roots().SelectMany(root => root.GetComponentsInChildren<T>()).ToArray();
    }

    /// <summary>
    /// Each shown text with its object's name, marked when its button is disabled, when its
    /// square flashes or when it is faded; input fields, pictures and playing sounds.
    /// </summary>
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder("--- " + Engine.ActiveScene.name + " ---\n");
        foreach (Transform shown in Active<Transform>())
        {
            GameObject go = shown.gameObject;
            foreach (Text text in go.GetComponents<Text>())
            {
                if (text.text.Length > 0)
                {
                    screen.Append(go.name + ": " + text.text.Replace("\n", "\\n") + Marks(text)).Append('\n');
                }
            }
            InputField input = go.GetComponent<InputField>();
            if (input != null)
            {
                screen.Append(go.name + " [input]: " + input.text + (input.isFocused ? " (focused)" : string.Empty)).Append('\n');
            }
            Image image = go.GetComponent<Image>();
            if (image != null && image.sprite)
            {
                screen.Append(go.name + " [picture]: " + image.sprite.name).Append('\n');
            }
            AudioSource audio = go.GetComponent<AudioSource>();
            if (audio != null && audio.isPlaying)
            {
                screen.Append(go.name + " [playing]: " + audio.clip.name).Append('\n');
            }
        }
        if (GUIUtility.systemCopyBuffer.Length > 0)
        {
            screen.Append("[clipboard]: " + GUIUtility.systemCopyBuffer).Append('\n');
        }
        return screen.ToString();
    }

    static string Marks(Text text)
    {
        string marks = string.Empty;
        Transform parent = text.transform.parent;
        Selectable button = text.GetComponent<Selectable>() ?? (parent == null ? null : parent.gameObject.GetComponent<Selectable>());
        if (button != null && !button.interactable)
        {
            marks += " (disabled)";
        }
        Animator animator = text.GetComponent<Animator>();
        if (animator != null && animator.GetBool("isFlashing"))
        {
            marks += " (flashing)";
        }
        if (text.color.a < 1f)
        {
            marks += " (faded)";
        }
        return marks;
    }
}
