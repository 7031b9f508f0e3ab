/*
 * Loads a file of key=text lines from the streaming assets folder into the table that labels are
 * looked up in; the latest instance to wake becomes the shared one.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LocalizationManager : MonoBehaviour {

    public static LocalizationManager instance;

    //KEY=TEXT, A LINE EACH
    public Dictionary<string, string> localizedText = new Dictionary<string, string>();

    void Awake() {
        instance = this;
    }

    public IEnumerator LoadLocalizedText(string fileName) {
        localizedText.Clear();
        foreach (string line in File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, fileName))) {
            string[] pair = line.Split('=');
            // Text after a second '=' is dropped, and a repeated key keeps its last line's text.
            localizedText[pair[0]] = pair[1];
        }
        yield return null;
    }
}
