/*
 * A serializable choice point, found by path_ID and path_Iteration, with its target paths and
 * iterations and its English and Serbian headings.
 */
using System.Collections.Generic;

[System.Serializable]
public class Decisions {
    public int path_ID;
    public int path_Iteration;
    public List<int> path_List;
    public List<int> iteration_List;
    public List<string> headings_List_EN;
    public List<string> headings_List_SR;
}
