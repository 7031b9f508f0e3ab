// The start: plays the engine's part for the game's scripts on the stand-in engine of stubs/. It builds what the first
// scene keeps, registers the Home and Game scenes as the editor would wire them, sets what the Home menu sets
// (arguments: player's name, language, episode) and loads the Game scene. Then, one command a line on standard input:
// click, press NAME, wait SECONDS, focus off, focus on; after each it prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Set only by BuildGame and never reset; once Game is left it refers to a destroyed manager,
    /// which compares equal to null, as Shown's check expects.
    /// </summary>
    static GameManager game;
    /// <summary>
    /// Keyed by object name and never cleared: a later AddButton with the same name replaces the
    /// entry, so after Game is built, Music and Sound are the pause panel's buttons.
    /// </summary>
    static Dictionary<string, Button> buttons = new Dictionary<string, Button>();

    public static void Main(string[] args) {
        Boot(args);
        Console.WriteLine(Screen());
        for (string line; (line = Console.ReadLine()) != null;) {
            if (!Command(line)) Console.WriteLine("unknown command or button: " + line);
            Console.WriteLine(Screen());
        }
    }

    public static void Boot(params string[] args) {
        // These must be set before DataStorage wakes below, because its Awake loads the save from
        // the persistent data folder, whose path is built from the company and product names.
        Application.identifier = "com.example.visualnovel";
        Application.companyName = "Example Studio";
        Application.productName = "Visual Novel";

        // DataStorage's Awake marks this object as kept, so every manager on it survives scene
        // loads while each scene's own objects are destroyed.
        var managers = new GameObject("Managers");
        managers.AddComponent<AudioSource>();
        managers.AddComponent<DataStorage>();
        var sound = managers.AddComponent<SoundManager>();
        // Gives each public AudioClip and Sprite field an empty asset named after the field, so a
        // screen shows that field's name wherever its asset is used; this runs after AddComponent
        // has already woken the SoundManager.
        foreach (var field in typeof(SoundManager).GetFields())
            if (field.FieldType == typeof(AudioClip)) field.SetValue(sound, new AudioClip { name = field.Name });
            else if (field.FieldType == typeof(Sprite)) field.SetValue(sound, new Sprite { name = field.Name });
        var notification = managers.AddComponent<LocalNotification>();
        notification.gameName = Application.productName;
        notification.descriptionText = "Your story goes on. Come back!";
        managers.AddComponent<AdvertisementManager>();
        managers.AddComponent<LocalizationManager>();

        Engine.AddScene(Constants.HOME_SCENE, BuildHome);
        Engine.AddScene(Constants.GAME_SCENE, BuildGame);

        // Applied after the save was loaded, so these override it; an unknown language makes
        // Enum.Parse throw, and a non-number makes int.Parse throw.
        if (args.Length > 0) DataStorage.instance.player_Name = args[0];
        if (args.Length > 1) DataStorage.instance.language = Enum.Parse<Language>(args[1], true);
        if (args.Length > 2) DataStorage.instance.choosen_Episode = int.Parse(args[2]);
        SceneManager.LoadScene(Constants.GAME_SCENE);
        // Exactly one frame, since t goes 0 and then 0.02, which is not below frame: it calls
        // Start on each live behaviour, the GameManager included, after BuildGame has filled its
        // fields.
        Engine.Run(Engine.frame);
    }

    public static bool Command(string line) {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // click is a whole tap: one frame with the button down and the next with it up. wait S
        // runs frames while elapsed time is below S, read with a dot as the decimal point: wait
        // 0.05 runs them at t = 0, 0.02 and 0.04, three in all, and zero or less runs none. focus
        // reaches live behaviours without running a frame.
        if (words.Length == 1 && words[0] == "click") Engine.Tap();
        else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Engine.Run(seconds);
        else if (words.Length == 2 && words[0] == "focus" && words[1] is "on" or "off") Engine.Focus(words[1] == "on");
        else if (words.Length == 2 && words[0] == "press" && buttons.TryGetValue(words[1], out var button) && Shown(button)) {
            // Reached only for a known button that Shown allows; an entry left from a scene
            // already unloaded is destroyed, equals null and is refused.
            button.onClick.Invoke();
            // This frame lets coroutines started by the handler move past their first yield, and
            // it runs Start on anything the handler created.
            Engine.Run(Engine.frame);
        }
        else return false;
        return true;
    }

    // a button can be tapped where it is shown: an active one, and a choice only while the chooser is in place
    static bool Shown(Button button) =>
        button != null && button.gameObject.activeInHierarchy && (game == null || button.transform.parent != game.chooser.transform || game.chooser.transform.position == game.chooser_Active.position);

    public static string Screen() {
        var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
        // music is the first AudioSource on the kept managers; sounds is that of the scene's
        // Manager object, the first active object tagged Manager.
        var music = SoundManager.instance.GetComponent<AudioSource>();
        var sounds = GameObject.FindGameObjectWithTag("Manager").GetComponent<AudioSource>();
        if (music.isPlaying) lines.Add("music: " + music.clip?.name);
        if (sounds.isPlaying) lines.Add("sound: " + sounds.clip.name);
        // Cleared once read, so each one-shot sound is listed on one screen only: the one after
        // the command that played it.
        if (sounds.oneShot != null) lines.Add("sound: " + sounds.oneShot.name);
        sounds.oneShot = null;

        if (SceneManager.GetActiveScene().name == Constants.HOME_SCENE) {
            // Music and Sound each show their image's sprite name; for sprites filled by Boot,
            // that is the SoundManager field the sprite came from.
            lines.Add("buttons: Rate, MoreApps, Share, PrivacyPolicy, Licence, Music " + buttons["Music"].GetComponent<Image>().sprite.name + ", Sound " + buttons["Sound"].GetComponent<Image>().sprite.name);
            return string.Join("\n", lines);
        }

        if (game.current_BgSingle.gameObject.activeSelf) lines.Add("background: single " + game.current_BgSingle.sprite.name);
        else {
            var at = game.current_BgMultiple.transform.position;
            // Exact positions decide: at (2, 0) it reads left, at (-2, 0) right, at (0, 0) middle,
            // and anywhere in between, while it moves, panning.
            var side = at == game.background_Left.position ? "left" : at == game.background_Right.position ? "right" : at == game.background_Middle.position ? "middle" : "panning";
            lines.Add("background: multiple " + game.current_BgMultiple.sprite.name + ", " + side);
        }

        foreach (var (panel, active, text) in new[] { (game.narator, game.narator_Active, game.narator_Text), (game.player, game.player_Active, game.player_Text), (game.character, game.character_Active, game.character_Text) }) {
            // Only a panel standing exactly at its active place is listed; one parked away or
            // still sliding is left out.
            if (panel.transform.position != active.position) continue;
            var sprite = panel.transform.GetChild(0).gameObject.GetComponent<Image>().sprite;
            var cloud = panel.transform.GetChild(1).gameObject.GetComponent<Image>().sprite == game.textbox_Cloud;
            // A textbox sprite equal to the cloud marks a thought. Text from the first '<color' on
            // is dropped, and a null text leaves nothing after the colon.
            lines.Add(panel.name + (sprite == null ? "" : " " + sprite.name) + (cloud ? " (thought)" : "") + ": " + text.text?.Split("<color")[0]);
        }

        // Choices with null text are skipped, so with two options filled the line reads 'choices:
        // Choice1 …, Choice2 …'.
        if (game.chooser.transform.position == game.chooser_Active.position)
            lines.Add("choices: " + string.Join(", ", game.choices.Select(c => (c.gameObject.name, c.GetComponent<TextMeshProUGUI>().text)).Where(c => c.text != null).Select(c => c.name + " " + c.text)));
        if (game.flash_Screen.activeSelf) lines.Add("flash");
        if (game.pausePanel.activeInHierarchy) lines.Add("pause: " + Labels("Resume", "Replay", "Music", "Sound", "Quit"));
        if (game.quitPanel.activeInHierarchy) lines.Add("quit: " + LocalizationManager.instance.localizedText["QuitQuestion"] + " " + Labels("Yes", "No"));
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Pairs each name with its text in the loaded language: Labels("Yes", "No") gives 'Yes (…), No
    /// (…)'; a key missing from the table throws.
    /// </summary>
    static string Labels(params string[] names) => string.Join(", ", names.Select(name => name + " (" + LocalizationManager.instance.localizedText[name] + ")"));

    static void BuildHome() {
        new GameObject("Manager") { tag = "Manager" }.AddComponent<AudioSource>();
        var rateMe = new GameObject("RateMe").AddComponent<RateMe>();
        rateMe.Store = RateMe.SelectStore.Google_Play;
        rateMe.privacyPolicy = "https://example.com/privacy-policy";
        rateMe.licenceLink = "https://example.com/licence";
        AddButton("Rate", null, rateMe.OnButton_Rate);
        AddButton("MoreApps", null, rateMe.OnButton_MoreApps);
        AddButton("Share", null, rateMe.OnButton_Share);
        AddButton("PrivacyPolicy", null, rateMe.PrivacyPolicy);
        AddButton("Licence", null, rateMe.CustomLinkLicence);
        AddButton("Music", null, SoundManager.instance.OnMusicButtonClicked).tag = "Music";
        AddButton("Sound", null, SoundManager.instance.OnSoundButtonClicked).tag = "Sound";
        SoundManager.instance.UpdateAudio();
        SoundManager.instance.UpdateButtons();
        SoundManager.instance.PlayMusic(SoundManager.instance.HomeBg);
    }

    static void BuildGame() {
        var manager = new GameObject("Manager") { tag = "Manager" };
        manager.AddComponent<AudioSource>();
        // Its Awake and OnEnable run inside AddComponent, before any field below is set; its Start
        // waits for the next frame, by which time all of them are set.
        game = manager.AddComponent<GameManager>();

        game.narator_Active = At(0, -3);
        game.narator_Inactive = At(0, -10);
        game.player_Active = At(-3, -3);
        game.player_Inactive = At(-10, -3);
        game.character_Active = At(3, -3);
        game.character_Inactive = At(10, -3);
        game.chooser_Active = At(0, 0);
        game.chooser_Inactive = At(0, 10);
        game.background_Middle = At(0, 0);
        game.background_Left = At(2, 0);
        game.background_Right = At(-2, 0);

        game.narator = Panel("narrator", game.narator_Inactive, out game.narator_Text);
        game.player = Panel("player", game.player_Inactive, out game.player_Text);
        game.character = Panel("character", game.character_Inactive, out game.character_Text);

        game.current_BgMultiple = new GameObject("BgMultiple").AddComponent<Image>();
        game.current_BgSingle = new GameObject("BgSingle").AddComponent<Image>();
        game.next_BgMultiple = new GameObject("NextBgMultiple").AddComponent<Image>();
        game.next_BgSingle = new GameObject("NextBgSingle").AddComponent<Image>();
        game.flash_Screen = new GameObject("Flash");
        game.flash_Screen.AddComponent<Image>();
        game.flash_Screen.SetActive(false);

        game.chooser = new GameObject("Chooser");
        // Starts parked at the inactive place, so no choice is listed or pressable until the
        // chooser is moved to its active one.
        game.chooser.transform.position = game.chooser_Inactive.position;
        game.choices = new Button[3];
        for (int i = 0; i < 3; i++) {
            // No listener is added here, so a press calls only what is later added to onClick;
            // press takes the names Choice1 to Choice3.
            game.choices[i] = AddButton("Choice" + (i + 1), game.chooser, null).GetComponent<Button>();
            game.choices[i].gameObject.AddComponent<TextMeshProUGUI>();
        }

        game.pause_Button = AddButton("Pause", null, game.On_PauseButton);
        game.navigation_Panel = new GameObject("Navigation");
        game.pausePanel = Child("PausePanel", game.navigation_Panel);
        game.quitPanel = Child("QuitPanel", game.navigation_Panel);
        AddButton("Resume", game.pausePanel, game.On_ResumeButton);
        AddButton("Replay", game.pausePanel, game.On_ReplayButton);
        AddButton("Music", game.pausePanel, game.On_MusicButton).tag = "Music";
        AddButton("Sound", game.pausePanel, game.On_SoundButton).tag = "Sound";
        AddButton("Quit", game.pausePanel, game.On_QuitButton);
        AddButton("Yes", game.quitPanel, game.On_YesButton);
        AddButton("No", game.quitPanel, game.On_NoButton);
        // Turned off after its children were added, so every pause and quit button fails Shown's
        // activeInHierarchy test until the panel is on again.
        game.navigation_Panel.SetActive(false);

        game.textbox_Normal = new Sprite { name = "textbox_Normal" };
        game.textbox_Cloud = new Sprite { name = "textbox_Cloud" };
    }

    static Transform At(float x, float y) {
        var place = new GameObject("Place").transform;
        place.position = new Vector3(x, y, 0);
        return place;
    }

    // child 0 the speaker's sprite, child 1 the textbox, with the text in it
    static GameObject Panel(string name, Transform inactive, out TextMeshProUGUI text) {
        var panel = new GameObject(name);
        panel.transform.position = inactive.position;
        Child("Sprite", panel).AddComponent<Image>();
        var textbox = Child("Textbox", panel);
        textbox.AddComponent<Image>();
        text = Child("Text", textbox).AddComponent<TextMeshProUGUI>();
        return panel;
    }

    static GameObject Child(string name, GameObject parent) {
        var child = new GameObject(name);
        if (parent != null) child.transform.SetParent(parent.transform);
        return child;
    }

    static GameObject AddButton(string name, GameObject parent, Action onClick) {
        var button = Child(name, parent);
        button.AddComponent<Image>();
        buttons[name] = button.AddComponent<Button>();
        if (onClick != null) buttons[name].onClick.AddListener(onClick);
        return button;
    }
}
