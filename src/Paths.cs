/*
 * A serializable path: an ID and its ordered story iterations.
 */
using System.Collections.Generic;

[System.Serializable]
public class Paths {
    public int path_ID;
    public List<Iterations> iteration_List;
}
