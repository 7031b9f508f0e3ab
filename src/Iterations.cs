using System.Collections.Generic;

[System.Serializable]
public class Iterations {
    public int iteration_ID;
    //0 THE NARATOR, 1 THE PLAYER, OTHERS A CHARACTER
    public int character_ID;
    public int outfit_ID;
    /// <summary>
    /// Last part of the sprite path Characters/character/outfit/state.
    /// </summary>
    public int character_State_ID;
    public int animation_ID;
    public string background_ID;
    //[0] ENGLISH, [1] SERBIAN
    public List<string> dialogue_List;
}
