// The start: does the Unity player's part for the first scene, then runs the frame loop until Application.Quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects a saved scene would hold for the registration screen, and fills the
/// screen's fields directly, going through reflection where a field may not be public.
/// </summary>
public static class FirstScene
{
    // Builds the first scene's content: the main controller, the tablet connection and the registration form.
    public static RegistrationFormScreen Build()
    {
        Engine.SceneNames.AddRange(new[] { "Registration", "Menu", "SetupWizard" });
        new GameObject("MainController").AddComponent<MainController>();

        var udp = new GameObject("UDPConnection");
        // The object is kept inactive while its components are set up, so that Awake and OnEnable,
        // which Unity defers on an inactive object, run only after IsDontDestroyOnLoad and the
        // data listener are in place.
        udp.SetActive(false);
        var connection = udp.AddComponent<UDPConnection>();
        connection.IsDontDestroyOnLoad = true;
        connection.OnDataRecieved.AddListener(udp.AddComponent<UDPController>().UDPCommand);
        udp.SetActive(true);

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var screen = Child(canvas, "RegistrationFormScreen").AddComponent<RegistrationFormScreen>();
        screen.loadingText = Label(Child(canvas, "LoadingText"), "Loading...").gameObject;
        screen.form = Child(canvas, "Form");
        screen.textField = Child(screen.form, "KeyField").AddComponent<InputField>();
        // Order matters: Main takes the form's buttons by index, and GetComponentsInChildren
        // returns them in hierarchy order, so Registration is 0, Cancel is 1 and Paste is 2.
        Button(screen.form, "RegistrationButton", screen.Registration);
        Button(screen.form, "CancelButton", screen.CancelRegistration);
        Button(screen.form, "PasteButton", screen.PasteFromClipboard);
        screen.MessageBox = MessageBox(canvas, "MessageBox");
        screen.MessageBoxError = MessageBox(canvas, "MessageBoxError");
        var install = MessageBox(canvas, "MessageBoxInstalUpdate");
        Button(install, "InstallButton", screen.OnStartUpdateClick);
        Button(install, "SkipButton", screen.OnSkipUpdateClick);
        // The string must match the field's name exactly; otherwise GetField gives null and Set
        // throws NullReferenceException.
        Set(screen, "MessageBoxInstalUpdate", install);
        var bar = Child(canvas, "ProgressBar");
        var progress = bar.AddComponent<ProgressBar>();
        Set(progress, "progress", Child(bar, "Fill").AddComponent<Image>());
        Set(progress, "label", Child(bar, "Label").AddComponent<TextMeshProUGUI>());
        // The bar is hidden only after its fill and label exist, so it can be shown later with
        // both parts already set.
        bar.SetActive(false);
        Set(screen, "progressBar", progress);
        // The form starts hidden, and Main feeds it typed lines only once something activates it.
        screen.form.SetActive(false);
        return screen;
    }

    /// <summary>
    /// Passing false to SetParent keeps the child's local layout instead of its world position.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static Text Label(GameObject go, string text)
    {
        var label = go.AddComponent<Text>();
        label.text = text;
        return label;
    }

    static void Button(GameObject parent, string name, UnityEngine.Events.UnityAction action)
    {
        var go = Child(parent, name);
        // The caption is the name without "Button", so "CancelButton" shows "Cancel".
        Label(go, name.Replace("Button", ""));
        go.AddComponent<Button>().onClick.AddListener(action);
    }

    static GameObject MessageBox(GameObject parent, string name)
    {
        var box = Child(parent, name);
        // Each box holds Form/MessageText with an empty text and starts hidden.
        Label(Child(Child(box, "Form"), "MessageText"), "");
        box.SetActive(false);
        return box;
    }

    /// <summary>
    /// Looks up a public or non-public instance field by name on the runtime type and assigns it.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}

static class Program
{
    /// <summary>
    /// Drives the registration screen from the console: changed on-screen texts are printed, and
    /// each typed line is entered as a key.
    /// </summary>
    static void Main()
    {
        var screen = FirstScene.Build();
        var lines = new ConcurrentQueue<string>();
        // Reads on a background thread so the frame loop never blocks on input; the final null
        // from ReadLine, meaning end of input, is queued too, and then the thread stops.
        new Thread(() =>
        {
            string line;
            do
                lines.Enqueue(line = Console.ReadLine());
            while (line != null);
        }) { IsBackground = true }.Start();

        // Last text printed for each label, so a label is printed only when it first shows or its
        // text changes.
        var shown = new Dictionary<Text, string>();
        Engine.Run(0.02f, () =>
        {
            foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
                if (text.isActiveAndEnabled && (!shown.TryGetValue(text, out var old) || old != text.text))
                    Console.WriteLine("[screen] " + text.name + ": " + (shown[text] = text.text));
            // At most one queued line is taken per frame, and only while the form is visible;
            // earlier input waits in the queue.
            if (screen == null || !screen.form.activeInHierarchy || !lines.TryDequeue(out var typed))
                return;
            var buttons = screen.form.GetComponentsInChildren<Button>();
            if (typed == null)
            {
                // End of input presses Cancel.
                buttons[1].onClick.Invoke();
                return;
            }
            // Forgetting the error text lets the same error message print again if this attempt
            // fails the same way.
            shown.Remove(screen.MessageBoxError.GetComponentInChildren<Text>());
            screen.textField.text = typed;
            buttons[0].onClick.Invoke();
        });
    }
}
