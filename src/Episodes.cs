/*
 * A serializable episode: its paths, its decisions, a lock flag, and progress kept as the current
 * path and iteration.
 */
using System.Collections.Generic;

[System.Serializable]
public class Episodes {
    public int episode_ID;
    public int episode_Path;
    public int path_Iteration;
    public bool episode_Locked;
    public List<Paths> path_List;
    public List<Decisions> decision_List;
}
