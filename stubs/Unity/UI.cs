// Stand-in for Unity's UI (UnityEngine.UI), its SceneManager (UnityEngine.SceneManagement) and TextMeshPro (TMPro):
// the members that the game's scripts call, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI {
    public class Image : Behaviour {
        public Sprite sprite;
        public float fillAmount = 1;
        public float alpha = 1;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => this.alpha = alpha;
    }

    public class Button : Behaviour {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent {
            List<Action> listeners = new List<Action>();
            public void AddListener(Action call) => listeners.Add(call);
            public void RemoveAllListeners() => listeners.Clear();
            public void Invoke() => listeners.ToList().ForEach(call => call());
        }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public string name;
    }

    // builds the named scene by calling what the host registered under that name, once the objects not kept are destroyed
    public static class SceneManager {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.scene };
    }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.Behaviour {
        public string text;
    }
}
