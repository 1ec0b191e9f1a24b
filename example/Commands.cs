/*
 * Turns one typed line into an action on the running game: the first word picks the command and
 * the trimmed rest is its argument. Key commands go both to Input and to X11Keys, while UI
 * commands find active objects by the text they show or by name; Call reaches any public method by
 * reflection. Bad input throws, and only wait can return a nonzero delay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The player's typed commands, one a line: keys, the mouse, scene buttons, typing and sliders.
/// </summary>
public static class Commands
{
    // Carries out one command; the answer is how many seconds to wait before the next one.
    public static float Run(string line)
    {
        // Splitting into at most two parts keeps spaces inside the argument: `click Load map
        // right` gives command click and rest `Load map right`.
        string[] words = line.Trim().Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "":
                return 0;
            case "press":
                // Each key is sent as a full press, down then up, so `press a b` taps a then b.
                foreach (string key in rest.Split(' '))
                {
                    Input.Press(Key(key));
                    X11Keys.Send(Key(key), true);
                    X11Keys.Send(Key(key), false);
                }
                return 0;
            case "hold":
                // hold and release take one key and send only the down or the up half.
                Input.Hold(Key(rest));
                X11Keys.Send(Key(rest), true);
                return 0;
            case "release":
                Input.Release(Key(rest));
                X11Keys.Send(Key(rest), false);
                return 0;
            case "scroll":
                Input.Scroll(Number(rest));
                return 0;
            case "mouse":
                // Needs two numbers: `mouse 100 200` moves to (100, 200, 0).
                string[] xy = rest.Split(' ');
                Input.MoveMouse(new Vector3(Number(xy[0]), Number(xy[1]), 0));
                return 0;
            case "wait":
                return Number(rest);
            case "call":
                Call(rest);
                return 0;
            case "click":
                // A trailing ` right` picks the right button and is cut off the label, so `click
                // Delete right` right-clicks what shows Delete.
                bool right = rest.EndsWith(" right");
                Click(right ? rest.Substring(0, rest.Length - " right".Length) : rest, right);
                return 0;
            case "type":
                Type(rest);
                return 0;
            case "slide":
                // Splitting at the last space lets a slider name hold spaces: `slide Scroll Speed
                // 2.5` sets Scroll Speed to 2.5.
                int last = rest.LastIndexOf(' ');
                Slide(rest.Substring(0, last), Number(rest.Substring(last + 1)));
                return 0;
            case "show":
                Show();
                return 0;
            default:
                throw new ArgumentException("Unknown command: " + words[0]);
        }
    }

    static KeyCode Key(string name)
    {
        // Key names parse ignoring case, so return and Return both give KeyCode.Return.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static float Number(string text)
    {
        // Invariant culture makes a dot the decimal mark whatever the machine's locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static IEnumerable<TMP_Text> Texts()
    {
        // Only enabled texts on active objects count, so hidden screens are not matched.
        return Object.FindObjectsOfType<TMP_Text>().Where(t => t.isActiveAndEnabled);
    }

    static bool Shows(GameObject go, string label)
    {
        return go.GetComponentsInChildren<TMP_Text>().Any(t => t.text == label);
    }

    // A pointer moving onto the object that shows label, then clicking it.
    public static void Click(string label, bool right = false)
    {
        TMP_Text text = Texts().FirstOrDefault(t => t.text == label);
        if (text == null)
        {
            throw new ArgumentException("Nothing shows " + label);
        }
        EventSystem.current.PointerClick(text.gameObject, right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
    }

    // Component[label].Method argument: a public method of the active component, the one whose
    // object shows label when one is given. The argument is a number, text, a hex colour, or the
    // name of the component's field that holds the object to pass.
    public static void Call(string command)
    {
        // `Type[Label].Method Arg` splits into type name, optional label, method and optional
        // argument; `ColorPicker.ApplyColor` has neither label nor argument.
        Match m = Regex.Match(command, @"^(\w+)(?:\[(.*?)\])?\.(\w+)(?:\s+(.*))?$");
        if (!m.Success)
        {
            throw new ArgumentException("Not a call: " + command);
        }
        string typeName = m.Groups[1].Value, label = m.Groups[2].Value, method = m.Groups[3].Value;
        string argument = m.Groups[4].Success ? m.Groups[4].Value : null;
        // Compares the short class name, ignoring namespaces, and takes the first active component
        // that matches.
        Component target = Object.FindObjectsOfType<Component>()
            .FirstOrDefault(c => c.GetType().Name == typeName && (label == "" || Shows(c.gameObject, label)));
        if (target == null)
        {
            throw new ArgumentException("No active " + typeName + (label == "" ? "" : " showing " + label));
        }
        // Whether an argument was given picks a one- or no-parameter public method; overloads with
        // the same count resolve to whichever reflection lists first.
        MethodInfo info = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .First(mi => mi.Name == method && mi.GetParameters().Length == (argument == null ? 0 : 1));
        object[] arguments = argument == null ? new object[0] : new[] { Argument(target, info.GetParameters()[0].ParameterType, argument) };
        info.Invoke(target, arguments);
    }

    static object Argument(Component target, Type type, string text)
    {
        if (type == typeof(string))
        {
            return text;
        }
        if (type.IsPrimitive)
        {
            // Primitives such as int, float and bool convert from text like `3` or `true`.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        if (type == typeof(Color))
        {
            return DalsaVia.ThemeManager.HexToColor(text);
        }
        // Any other type must name a field on the target, public or private, whose current value
        // is passed.
        FieldInfo field = target.GetType().GetField(text, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        return field.GetValue(target);
    }

    // NAME TEXT: each character typed into the active input field of that name.
    public static void Type(string command)
    {
        // The longest matching name wins: with fields Search and Search Box, `Search Box cats`
        // types cats into Search Box.
        TMP_InputField field = Object.FindObjectsOfType<TMP_InputField>()
            .Where(f => command.StartsWith(f.name + " ") || command == f.name)
            .OrderByDescending(f => f.name.Length).FirstOrDefault();
        if (field == null)
        {
            throw new ArgumentException("No input field for: " + command);
        }
        // Skips the name and its space; a command that is only the name types nothing, as Math.Min
        // keeps the start inside the string.
        foreach (char c in command.Substring(Math.Min(command.Length, field.name.Length + 1)))
        {
            field.Append(c);
        }
    }

    public static void Slide(string name, float value)
    {
        Slider slider = Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.name == name);
        if (slider == null)
        {
            throw new ArgumentException("No slider " + name);
        }
        // Assigning value, rather than calling SetValueWithoutNotify, runs the slider's
        // onValueChanged listeners after Unity clamps it to the range.
        slider.value = value;
    }

    public static void Show()
    {
        foreach (TMP_Text text in Texts().Where(t => t.text != ""))
        {
            // Line breaks become ` / ` so each text prints on one console line.
            Console.WriteLine(text.name + ": " + text.text.Replace("\n", " / "));
        }
        foreach (TMP_InputField field in Object.FindObjectsOfType<TMP_InputField>().Where(f => f.text != ""))
        {
            Console.WriteLine(field.name + ": " + field.text);
        }
    }
}
