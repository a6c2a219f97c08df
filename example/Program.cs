/*
 * Runs a scene from a text script. Main builds the scene named by the first argument, or the menu
 * if there is none, then passes each line read from standard input to run until input ends. start
 * resets the Host, builds the scene through Scenes.build and runs one frame, so the scene's
 * scripts have woken before the first command. run maps the first word of each line to a Host call
 * or a service hook, then advances one frame so the input takes effect. press finds a public
 * method by name on an object's components and calls it with arguments taken from a second object.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// Does Unity's part: builds a scene, runs frames and turns typed commands into the input Unity would deliver.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        start(args.Length > 0 ? args[0] : "menu");
        string line;
        while ((line = Console.ReadLine()) != null)
            run(line);
    }

    public static void start(string scene, string persistentDataPath = null)
    {
        Host.reset(persistentDataPath);
        Host.load(() => Scenes.build(scene));
        Host.frame();
    }

    public static void run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return;
        Host.log("> " + line);
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest is the whole line after the command word with inner spaces kept, for commands whose
        // argument may contain spaces; e.g. "push  a b" gives words[0] "push" and rest "a b".
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "frames":
                // Runs words[1] frames, e.g. "frames 3" calls Host.frame three times; a count of
                // zero or below runs none.
                for (int i = int.Parse(words[1]); i > 0; i--) Host.frame();
                return;
            case "wait":
                // The invariant culture makes "0.5" parse the same whatever the machine's locale
                // is.
                Host.wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                return;
            case "press": press(words[1], words[2], words.Length > 3 ? words[3] : null); break;
            case "click": Host.click(Host.path(words[1])); break;
            case "key": Host.key(words[1]); break;
            case "pause": Host.pause(true); break;
            case "resume": Host.pause(false); break;
            case "show": foreach (string l in Host.show(words.Length > 1 ? words[1] : null)) Host.log(l); break;
            case "push": GarnodorManager.standInPush(rest); break;
            case "referrer": GarnodorManager.standInReferrer(rest); break;
            case "quest": Prime31.PlayGameServices.standInClaimQuest(rest); break;
            case "signout": Prime31.PlayGameServices.standInSignOut(); break;
            case "adclick": HeyzapStandIn.click(words[1]); break;
            case "install": GarnodorTools.Sharing.standInInstall(words[1]); break;
            default: Host.log("unknown command: " + words[0]); return;
        }
        // One frame after each input command lets handlers and Update react before the next line;
        // frames, wait and unknown commands return before reaching this.
        Host.frame();
    }

    /// <summary>
    /// A UI button's click: the public METHOD of the component on PATH that has it, given the GameObject, or the component of the parameter's type, at ARGPATH.
    /// </summary>
    static void press(string path, string method, string argPath)
    {
        GameObject go = Host.path(path);
        if (go == null)
        {
            Host.log("no object at " + path);
            return;
        }
        GameObject argGO = argPath == null ? null : Host.path(argPath);
        foreach (Component c in go.GetComponents<Component>())
        {
            // Public instance and static methods both match; the first component in GetComponents
            // order that has the name is used, and later components are not tried.
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            if (m == null)
                continue;
            // Each parameter gets argGO if it is a GameObject, argGO's component of that type if
            // it is a Component type (null when there is no argPath), its default value if it has
            // one, and null otherwise; e.g. a method taking a Text, with argPath naming the popup
            // title, receives that object's Text.
            object[] args = m.GetParameters().Select(p =>
                p.ParameterType == typeof(GameObject) ? argGO
                : typeof(Component).IsAssignableFrom(p.ParameterType) ? argGO?.GetComponent(p.ParameterType)
                : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            // An exception from the method, wrapped by reflection, goes to Debug.LogException
            // instead of ending the script, and press still returns as if the call succeeded.
            try { m.Invoke(m.IsStatic ? null : c, args); }
            catch (Exception e) { Debug.LogException(e); }
            return;
        }
        Host.log("no method " + method + " on " + path);
    }
}
