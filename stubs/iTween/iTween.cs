// Stand-in for the iTween plug-in: MoveTo only, moving an object to a position over the given time as frames pass.
using UnityEngine;

public class iTween : MonoBehaviour {
    Vector3 from, to;
    float start, time;

    public static void MoveTo(GameObject target, Vector3 position, float time) {
        Destroy(target.GetComponent<iTween>());
        var tween = target.AddComponent<iTween>();
        tween.from = target.transform.position;
        tween.to = position;
        tween.start = Time.time;
        tween.time = time;
    }

    void Update() {
        transform.position = Vector3.Lerp(from, to, (Time.time - start) / time);
        if (Time.time - start >= time) Destroy(this);
    }
}
