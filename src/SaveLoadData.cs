/*
 * Saves the shared DataStorage's public fields as JSON in the persistent data folder and loads
 * them back onto that same instance.
 */
using System.IO;
using UnityEngine;

public static class SaveLoadData {

    static string SavePath {
        get { return Path.Combine(Application.persistentDataPath, "save.json"); }
    }

    public static void Save() {
        // WriteAllText needs the folder to exist; creating one that already exists does nothing.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, JsonUtility.ToJson(DataStorage.instance));
    }

    //WITHOUT A SAVE, THE STORY SHIPPED IN RESOURCES
    public static void Load() {
        if (File.Exists(SavePath))
            JsonUtility.FromJsonOverwrite(File.ReadAllText(SavePath), DataStorage.instance);
        else
            JsonUtility.FromJsonOverwrite((Resources.Load("Story") as TextAsset).text, DataStorage.instance);
    }
}
