/*
 * Holds the player's settings and story progress on one shared instance that survives scene loads
 * and fills itself from the save as it wakes.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataStorage : MonoBehaviour {

    public static DataStorage instance;

    public Language language;
    public List<Episodes> episode_List;
    public int choosen_Episode = 1;
    public string player_Name;
    public bool music_Settings = true;
    public bool sound_Settings = true;
    public bool new_Episode_To_Unlock;
    public int episode_To_Unlock;

    void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this);
            SaveLoadData.Load();
        }
        else
            DestroyImmediate(this.gameObject);
    }
}
