// The host's part: loads the scene, plays the engine's frames, takes the player's taps from
// standard input and prints the screen. Each line: "<object> <callFuncName> [<sender>]" (sender a
// descendant of object, "A/B" for B under A), or pause, resume, offline, online.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

GameObject canvas = Scene.Load();
Run(canvas);
string line;
while ((line = Console.ReadLine()) != null) {
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) {
        continue;
    }
    Console.WriteLine("> " + line);
    switch (words[0]) {
        case "pause": Engine.Pause(true); break;
        case "resume": Engine.Pause(false); break;
        case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
        case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
        default: Scene.Tap(words); break;
    }
    Run(canvas);
}

// One second of frames, then the screen.
static void Run(GameObject canvas)
{
    for (int i = 0; i < 10; i++) {
        Engine.Step(0.1f);
    }
    Print(canvas.transform, string.Empty);
    Console.WriteLine();
}

static void Print(Transform parent, string path)
{
    foreach (Transform child in parent) {
        if (!child.gameObject.activeSelf) {
            continue;
        }
        List<string> parts = new List<string>();
        Text text = child.GetComponent<Text>();
        Image image = child.GetComponent<Image>();
        Button button = child.GetComponent<Button>();
        if (text != null) {
            parts.Add("\"" + text.text.Replace(Environment.NewLine, " ") + "\"" + (text.enabled ? "" : " off"));
        }
        if (image != null) {
            parts.Add("[" + (image.sprite == null ? "no sprite" : image.sprite.name) + (image.color.a == 0 ? ", clear" : "") +
                (image.fillAmount < 1 ? ", fill " + image.fillAmount.ToString("0.00") : "") + "]" + (image.enabled ? "" : " off"));
        }
        if (button != null) {
            parts.Add(button.interactable ? "(button)" : "(button, disabled)");
        }
        if (parts.Count > 0) {
            Console.WriteLine(path + child.name + ": " + string.Join(" ", parts));
        }
        Print(child, path + child.name + "/");
    }
}
