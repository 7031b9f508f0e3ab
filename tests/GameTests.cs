// The game played through the start's scenes on the stand-in engine, then the rules it rests on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests drive the game through text commands and check the rendered screen text and the
/// captured log messages.
/// </summary>
public class GameTests {
    /// <summary>
    /// This is static because the static constructor attaches the handler only once. Each test
    /// empties it first, and parallel runs are disabled, so it holds only the current test's
    /// messages.
    /// </summary>
    static readonly List<string> log = new List<string>();
    /// <summary>
    /// persistentDataPath points here, so a save.json written by one test never reaches another.
    /// </summary>
    readonly string saves = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// xUnit creates a new instance for every test, so subscribing here rather than in the instance
    /// constructor keeps each message from being recorded several times.
    /// </summary>
    static GameTests() {
        Application.logMessageReceived += log.Add;
    }

    /// <summary>
    /// This runs before every test: it resets the engine, redirects saves to this instance's folder
    /// and empties the log.
    /// </summary>
    public GameTests() {
        Engine.Clear();
        Application.persistentDataPath = saves;
        log.Clear();
    }

    /// <summary>
    /// Runs the commands in order, and each one must report success; a failing command fails the
    /// test with its own text as the message. Returns the screen text the assertions search.
    /// </summary>
    static string Play(params string[] commands) {
        foreach (var command in commands) Assert.True(Program.Command(command), command);
        return Program.Screen();
    }

    // a tap once the line is typed, and time for the next to be typed
    static string Next(int lines) {
        // Four seconds is enough for these test lines to finish typing, while the typing test
        // shows a line still partial after 0.8 seconds.
        for (int i = 0; i < lines; i++) Play("click", "wait 4");
        return Program.Screen();
    }

    // as the Home menu does: the episode's progress set, then the Game scene loaded
    static void StartAt(int episode, int iteration, string language = "English") {
        // Clearing first lets one test call StartAt twice and start fresh each time.
        Engine.Clear();
        Program.Boot("Ana", language, episode + "");
        // Progress is set after Boot loads the data and before the Game scene loads, so the scene
        // opens at this iteration. Iteration 1 is the first line.
        Episode(episode).path_Iteration = iteration;
        SceneManager.LoadScene(Constants.GAME_SCENE);
        // Gives the opening line time to finish typing before the test inspects it.
        Play("wait 3");
    }

    /// <summary>
    /// Finds the episode by its ID, not its list position; a missing ID gives null.
    /// </summary>
    static Episodes Episode(int id) => DataStorage.instance.episode_List.Find(e => e.episode_ID == id);

    [Fact]
    public void StartsTheEpisodeWithItsBackgroundMusicAndFirstLine() {
        Program.Boot("Ana", "English", "1");
        var screen = Play("wait 3");
        // Screen lines come in a fixed order: music, background with its kind and position, then
        // the speaker and text.
        Assert.Contains("music: hotel\nbackground: multiple Backgrounds/Room, middle\nnarrator: Monday morning. The city is still asleep.", screen);
        // In English the Resume key maps to the same word, whereas the Serbian test expects
        // Nastavi.
        Assert.Equal("Resume", LocalizationManager.instance.localizedText["Resume"]);
    }

    [Fact]
    public void TellsTheStoryTapByTapWithEachSpeakerOnItsSide() {
        StartAt(1, 1);
        Next(1);
        // Splitting at the speaker prefix keeps only the typed text. After 0.8 seconds it is a
        // proper prefix of the full line, so text appears over time.
        var typing = Play("click", "wait 0.8").Split("player Characters/1/0/0: ")[1];
        Assert.StartsWith(typing, "I'm Ana, and I'm late again!");
        Assert.NotEqual("I'm Ana, and I'm late again!", typing);
        // The narrator sits in the middle, the player's line pans the background left, and another
        // character's pans it right.
        Assert.Contains("background: multiple Backgrounds/Room, left\nplayer Characters/1/0/0: I'm Ana, and I'm late again!", Play("wait 3"));
        Assert.Contains("player Characters/1/0/2 (thought): Maybe nobody will notice...", Next(1));
        Assert.Contains("background: multiple Backgrounds/Cafe, right\ncharacter Characters/2/0/0: Good morning! What will it be?", Next(2));
    }

    [Fact]
    public void ChangesTheBackgroundAtOnceOrWithATransitionAndTheMusicFollows() {
        StartAt(1, 4);
        // The music changes in the same step as the background.
        Assert.Contains("music: cafe\nbackground: multiple Backgrounds/Cafe, middle\nnarrator: Half an hour later", Next(1));
        StartAt(1, 8);
        // A single background shows no position, whereas a multiple one pans.
        Assert.Contains("music: airport\nbackground: single Backgrounds/Airport\nnarrator: At the airport", Next(1));
        Assert.Contains("music: plane\nbackground: multiple Backgrounds/InsidePlane, middle\nnarrator: On board", Next(1));
    }

    [Fact]
    public void TheAlarmRingsUntilTheTap() {
        StartAt(1, 1);
        Assert.Contains("sound: Alarm\nbackground: multiple Backgrounds/Room, middle\nnarrator: Beep! Beep! The alarm clock rings.", Next(1));
        // The alarm sound is still on after ten seconds and stops only with the tap that advances
        // the line.
        Assert.Contains("sound: Alarm", Play("wait 10"));
        Assert.DoesNotContain("Alarm", Play("click", "wait 4"));

        // a tap while a long alarm line is still typed waits for it, and the next tap plays the next line
        StartAt(1, 1);
        // Iteration_List[1] is the alarm line; 100 characters keep it typing past 2.2 seconds.
        Episode(1).path_List[0].iteration_List[1].dialogue_List[0] = new string('!', 100);
        // The first tap reaches the alarm line and the second lands mid-typing. The next lines
        // still appear in order, so no line is skipped.
        Play("click", "wait 2.2", "click", "wait 4");
        Assert.Contains("player Characters/1/0/0: I'm Ana, and I'm late again!", Next(1));
        Assert.Contains("player Characters/1/0/2 (thought): Maybe nobody will notice...", Next(1));
    }

    [Fact]
    public void AChoiceFollowsItsPathAndItsReturnComesBack() {
        StartAt(1, 6);
        // Choices render as button names with headings.
        Assert.Contains("choices: Choice1 Coffee, Choice2 Water", Next(1));
        Assert.Contains("player Characters/1/0/0: A strong coffee, please.", Play("press Choice1", "wait 3"));
        // After the chosen path's line, the story returns to the shared line.
        Assert.Contains("character Characters/2/0/0: Coming right up!", Next(1));
    }

    [Fact]
    public void AReturnWithoutADecisionEndsInAFlash() {
        StartAt(2, 1);
        // In episode 2 the first tap reaches a return with no decision, and a flash with its ad
        // follows.
        Assert.Contains("flash", Play("click"));
        Assert.Contains("Ad: flash interstitial", log);
        Assert.Contains("music: venice\nbackground: multiple Backgrounds/Boutique, right\ncharacter Characters/2/0/0: Welcome to my boutique, Ana!", Play("wait 4"));
    }

    [Fact]
    public void AFlashPausesTheMusicShowsAnAdAndGoesOn() {
        StartAt(1, 12);
        var flash = Play("click");
        Assert.Contains("flash", flash);
        // The flash screen has no music line.
        Assert.DoesNotContain("music", flash);
        // Exact equality: the flash ad is the only logged message.
        Assert.Equal(new[] { "Ad: flash interstitial" }, log);
        // The whole screen after the flash starts again from the Game scene line.
        Assert.Equal("scene: Game\nmusic: venice\nbackground: multiple Backgrounds/Venice, middle\nnarrator: Venice! The trip begins.", Play("wait 4"));
    }

    [Theory]
    [InlineData(1, true, true)]
    [InlineData(1, false, false)]
    [InlineData(2, true, false)]
    public void TheEndResetsTheEpisodeFlagsALockedNextOneSavesAndGoesHome(int episode, bool nextLocked, bool flagged) {
        // These iterations are the last lines of episodes 1 and 2, so one tap ends the episode.
        StartAt(episode, episode == 1 ? 14 : 3);
        Episode(2).episode_Locked = nextLocked;
        // The rows cover three cases: the next episode locked, so the flag is raised; unlocked, so
        // it stays false; and episode 2 ending with the flag already true, which the end clears.
        DataStorage.instance.new_Episode_To_Unlock = episode == 2;
        Assert.StartsWith("scene: Home", Play("click", "wait 4"));
        Assert.Contains("Ad: end of episode interstitial", log);
        // The ended episode's progress goes back to path 0, iteration 1.
        Assert.Equal((0, 1), (Episode(episode).episode_Path, Episode(episode).path_Iteration));
        Assert.Equal(flagged, DataStorage.instance.new_Episode_To_Unlock);
        // When flagged, episode_To_Unlock names episode 2; otherwise it is 0.
        Assert.Equal(flagged ? 2 : 0, DataStorage.instance.episode_To_Unlock);
        // Checks that the flag reached the JSON save, not only memory.
        Assert.Contains("\"new_Episode_To_Unlock\":" + (flagged ? "true" : "false"), File.ReadAllText(Path.Combine(saves, "save.json")));
    }

    [Fact]
    public void ThePauseMenuStopsTimeTogglesSettingsQuitsOrReplays() {
        Program.Boot("Ana", "English", "1");
        // The first line is half typed when Pause is pressed.
        var typed = Play("wait 0.8", "press Pause");
        Assert.Contains("pause: Resume (Resume), Replay (Replay)", typed);
        // Two more seconds change only the click sound line, because time stops while paused.
        Assert.Equal(typed.Replace("sound: ClickSound\n", ""), Play("wait 2"));
        Assert.Contains("narrator: Monday morning. The city is still asleep.", Play("press Resume", "wait 3"));
        // Turning music and sound off removes the music line and clears both settings.
        Assert.DoesNotContain("music", Play("click", "press Pause", "press Music", "press Sound"));
        Assert.False(DataStorage.instance.music_Settings || DataStorage.instance.sound_Settings);
        Assert.Contains("quit: Quit the episode? Yes (Yes), No (No)", Play("press Quit"));
        // No returns to the pause menu, which stays up when focus is lost.
        Assert.Contains("pause:", Play("press No", "focus off"));
        // Replay restarts from the first line.
        Assert.Contains("narrator: Monday morning.", Play("press Replay", "wait 3"));
        Assert.StartsWith("scene: Home", Play("press Pause", "press Quit", "press Yes"));
        // Quitting with Yes keeps progress at iteration 2, unlike the reset at an episode's end.
        Assert.Equal(2, Episode(1).path_Iteration);
    }

    [Fact]
    public void ProgressSavedOnLosingFocusResumesAtTheNextStart() {
        StartAt(1, 1, "Serbian");
        Next(2);
        // Losing focus saves progress and schedules a reminder through the Android bridge.
        Play("focus off");
        Assert.Contains("Android com.myawesomenotifications.AlarmReceiver.setNotificationWithThreeDayRepetition(Visual Novel, Your story goes on. Come back!, com.unity3d.player.UnityPlayer.currentActivity)", log);
        Engine.Clear();
        // Boot with no arguments reads the save and resumes, in Serbian, at the line after the
        // last one shown.
        Program.Boot();
        Assert.Contains("player Characters/1/0/2 (thought): Možda niko neće primetiti...", Play("wait 3"));
    }

    [Fact]
    public void TheClickSoundsOnlyWhenSoundIsOnAndHomeShowsTheSettings() {
        Program.Boot("Ana", "English", "1");
        // The click sound plays only while sound is on.
        Assert.Contains("sound: ClickSound", Play("press Pause"));
        Play("press Sound");
        Assert.DoesNotContain("ClickSound", Play("press Resume"));
        // Home lists each setting with its on or off label.
        Assert.Contains("Music music_On, Sound sound_Off", Play("press Pause", "press Quit", "press Yes"));
        // Toggling the settings on Home and losing focus saves them, as the fresh Boot confirms.
        Assert.Contains("Music music_Off, Sound sound_On", Play("press Music", "press Sound", "focus off"));
        Engine.Clear();
        Program.Boot();
        Assert.False(DataStorage.instance.music_Settings);
        Assert.True(DataStorage.instance.sound_Settings);
    }

    [Theory]
    [InlineData(Constants.BG_CAFE_ENTRANCE, "cafe")]
    [InlineData(Constants.BG_RECEPTION, "hotel")]
    [InlineData(Constants.BG_PARTY, "party")]
    [InlineData(Constants.BG_AIRPORT, "airport")]
    [InlineData(Constants.BG_INSIDE_PLANE, "plane")]
    [InlineData(Constants.BG_GONDOLA, "venice")]
    [InlineData("Moon", "hotel")]
    public void TheMusicFollowsTheBackgroundAndAnUnknownOneKeepsIt(string background, string music) {
        Program.Boot("Ana", "English", "1");
        // PlayMusic is called directly. Moon matches nothing, so the hotel music of the first
        // scene keeps playing.
        SoundManager.instance.PlayMusic(background);
        Assert.Contains("music: " + music + "\n", Program.Screen());
    }

    [Fact]
    public void BothLanguagesTellTheLinesHeadingsAndMenu() {
        // In Serbian the dialogue, the choice headings and the menu all change language.
        StartAt(1, 6, "Serbian");
        Assert.Contains("character Characters/2/0/0: Dobro jutro! Šta ćete?", Program.Screen());
        Assert.Contains("choices: Choice1 Kafa, Choice2 Voda", Next(1));
        Assert.Contains("player Characters/1/0/0: Samo čašu vode.", Play("press Choice2", "wait 3"));
        Assert.Contains("pause: Resume (Nastavi)", Play("press Pause"));
    }

    [Theory]
    [InlineData(WrapMode.Default, "a b c")]
    [InlineData(WrapMode.Loop, "a b c a b c a b")]
    [InlineData(WrapMode.PingPong, "a b c b a b c b")]
    public void ImageAnimatorPlaysItsFramesOnceLoopingOrPingPong(WrapMode wrap, string frames) {
        var animator = Animator(wrap);
        var shown = new List<string>();
        // Only changes of sprite are recorded, so the list shows the frame order, not how long
        // each frame lasted.
        for (int i = 0; i < 50; i++, Engine.Run(Engine.frame))
            if (shown.LastOrDefault() != animator.GetComponent<Image>().sprite.name) shown.Add(animator.GetComponent<Image>().sprite.name);
        Assert.StartsWith(frames, string.Join(" ", shown));
        // Only Default stops on its own.
        Assert.Equal(wrap != WrapMode.Default, animator.isPlaying);
    }

    [Fact]
    public void ImageAnimatorReplaysAnEndedOnceAndPlaysTheNextForwardsAfterAPingPong() {
        var animator = Animator(WrapMode.Default);
        Engine.Run(1);
        // The once-only animation has ended after one second, and Play(0) restarts it from frame
        // a.
        animator.Play(0);
        Assert.Equal(("a", true), (animator.GetComponent<Image>().sprite.name, animator.isPlaying));

        animator = Animator(WrapMode.PingPong);
        animator.animList[1].wrapMode = WrapMode.Loop;
        // After 0.35 seconds the first animation is partway back through its frames.
        Engine.Run(0.35f);
        animator.Play("second");
        // At 10 fps, 0.15 seconds is one and a half frames, so frame index 1, e, shows. The second
        // animation therefore started forwards from d.
        Engine.Run(0.15f);
        Assert.Equal("e", animator.GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void ImageAnimatorPlaysByNameStopsAndLogsUnknownNamesAndIndexes() {
        var animator = Animator(WrapMode.Loop);
        animator.Play("second");
        // Playing by name reports that name and shows its first frame.
        Assert.Equal(("second", "d"), (animator.Playing(), animator.GetComponent<Image>().sprite.name));
        animator.Stop();
        Assert.False(animator.isPlaying);
        Assert.Equal((1, "first"), (animator.GetAnimationIndex("second"), animator.GetAnimationName(0)));
        // Unknown names give -1 and out-of-range indexes give an empty string. Each logs one
        // error, in call order.
        Assert.Equal((-1, ""), (animator.GetAnimationIndex("third"), animator.GetAnimationName(2)));
        Assert.Equal(new[] { "Error: No animation \"third\" found.", "Error: Requested index is out of range" }, log);
    }

    static ImageAnimator Animator(WrapMode wrap) {
        var holder = new GameObject("Animated");
        // Animations are assigned while the object is inactive, so whatever runs on activation
        // already sees animList.
        holder.SetActive(false);
        var animator = holder.AddComponent<ImageAnimator>();
        animator.animList = new[] { Animation("first", wrap, "a", "b", "c"), Animation("second", wrap, "d", "e") };
        holder.SetActive(true);
        return animator;
    }

    static ImageAnimator.ImageAnimation Animation(string name, WrapMode wrap, params string[] frames) =>
        new ImageAnimator.ImageAnimation { animName = name, wrapMode = wrap, fps = 10, images = frames.Select(f => new Sprite { name = f }).ToArray() };

    [Fact]
    public void LocalNotificationSchedulesAndCancelsThroughTheAndroidBridge() {
        Program.Boot();
        // Scheduling and cancelling ID 7 both go through logged Android calls, and cancelling also
        // clears the badge.
        LocalNotification.instance.SetNotification(7, "Title", "Text", 60);
        LocalNotification.instance.CancelNotifications(7);
        Assert.Contains("Android com.myawesomenotifications.AlarmReceiver.setNotification(7, Title, Text, 60, com.unity3d.player.UnityPlayer.currentActivity)", log);
        Assert.Contains("Android com.myawesomenotifications.AlarmReceiver.CancelNotification(7, com.unity3d.player.UnityPlayer.currentActivity)", log);
        Assert.Contains("Android com.myawesomenotifications.AlarmReceiver.cancelBadge(com.unity3d.player.UnityPlayer.currentActivity)", log);
    }

    [Fact]
    public void RateMeOpensTheStorePagesSharesAndOpensTheLinks() {
        Program.Boot();
        SceneManager.LoadScene(Constants.HOME_SCENE);
        // Waiting 0.1 seconds lets Home build its buttons. The first pass uses the default store.
        Play("wait 0.1", "press Rate", "press MoreApps", "press Share", "press PrivacyPolicy", "press Licence");
        // Switching the store changes only the Rate and MoreApps pages.
        RateMe.instance.Store = RateMe.SelectStore.Amazon_Store;
        Play("press Rate", "press MoreApps");
        // Only the OpenURL messages are compared, in order; Share adds none.
        Assert.Equal(new[] {
            "OpenURL https://play.google.com/store/apps/details?id=com.example.visualnovel",
            "OpenURL https://play.google.com/store/apps/developer?id=Example+Studio",
            "OpenURL https://example.com/privacy-policy",
            "OpenURL https://example.com/licence",
            "OpenURL http://www.amazon.com/gp/mas/dl/android?p=com.example.visualnovel",
            "OpenURL http://www.amazon.com/gp/mas/dl/android?p=com.example.visualnovel&showAll=1" }, log.Where(l => l.StartsWith("OpenURL")));
        // Share sends the default store page through an Android chooser intent.
        Assert.Contains("Android android.content.Intent.putExtra(EXTRA_TEXT, https://play.google.com/store/apps/details?id=com.example.visualnovel)", log);
        Assert.Contains("Android com.unity3d.player.UnityPlayer.currentActivity.startActivity(android.content.Intent.createChooser)", log);
    }
}
