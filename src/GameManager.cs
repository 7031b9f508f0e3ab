/*
 * Runs one story episode in this scene. Start loads the chosen episode from DataStorage, resumes
 * at its saved path and iteration, sets the background and music, and plays that iteration.
 * PlayCurrentIteration picks the action from each iteration's animation_ID. Dialogue steps slide
 * the narrator, player or character panel on screen and type the line with TextWriter; the other
 * IDs run flash, alarm, chooser, return or background coroutines. When typing ends, TextWriter
 * reopens input and calls PrepareNextIteration to move current_Iteration forward, so the next
 * mouse release in Update plays it. Coroutines that need no click advance and play the next step
 * themselves. ongoing_Path and ongoing_Iteration hold the reached position, which is saved on
 * quit, on focus loss and at episode end.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
    [Header("Participants")]
    public GameObject narator;
    /// <summary>
    /// PlayCurrentIteration sets this object's children by index, so child 0 must carry an Image
    /// for the portrait and child 1 an Image for the text box.
    /// </summary>
    public GameObject player;
    /// <summary>
    /// Shared by every speaker whose character_ID is not 0 or 1, and laid out like player: child 0
    /// is the portrait Image and child 1 the text box Image.
    /// </summary>
    public GameObject character;
    public TextMeshProUGUI narator_Text;
    public TextMeshProUGUI player_Text;
    public TextMeshProUGUI character_Text;

    [Header("Participant positions")]
    public Transform narator_Active;
    /// <summary>
    /// Each participant has an on-screen and an off-screen anchor, and iTween moves it between
    /// their positions. Switching speakers hides the old one in 0.1 s and shows the new one in 0.5
    /// s.
    /// </summary>
    public Transform narator_Inactive;
    public Transform player_Active;
    public Transform player_Inactive;
    public Transform character_Active;
    public Transform character_Inactive;
    public Transform chooser_Active;
    public Transform chooser_Inactive;
    /// <summary>
    /// The multi-panel background follows the speaker: it moves to the middle for the narrator, to
    /// the left for the player and to the right for a character.
    /// </summary>
    public Transform background_Middle;
    public Transform background_Left;
    public Transform background_Right;

    [Header("Animations")]
    public Image current_BgMultiple;
    public Image current_BgSingle;
    /// <summary>
    /// The next_ images hold the incoming sprite behind the current one while a background change
    /// drains the current image's fillAmount to reveal it.
    /// </summary>
    public Image next_BgMultiple;
    public Image next_BgSingle;
    public GameObject flash_Screen;
    public GameObject chooser;
    /// <summary>
    /// ChooserAnimation fills these by index, so there must be at least as many buttons as the
    /// decision has paths, and each button object must also carry a TextMeshProUGUI for its
    /// heading.
    /// </summary>
    public Button[] choices;
    /// <summary>
    /// True only once a line has finished typing. Update needs it before a click plays the next
    /// iteration, and every step clears it first, so clicks during typing or a transition are
    /// ignored.
    /// </summary>
    private bool can_Proceed = true;
    /// <summary>
    /// Allows exactly one advance per preparation. Callers set it true right before
    /// PrepareNextIteration, which clears it, so a second call cannot skip an iteration.
    /// </summary>
    private bool can_Prepare_Next = true;

    [Header("Panels")]
    public GameObject navigation_Panel;
    public GameObject pausePanel;
    public GameObject quitPanel;
    public GameObject pause_Button;

    /// <summary>
    /// PlayCurrentIteration uses the cloud sprite for ANIMATION_CLOUD lines and the normal sprite
    /// for every other dialogue line.
    /// </summary>
    public Sprite textbox_Normal;
    public Sprite textbox_Cloud;

    public TextMeshProUGUI test;

    //USED FOR GAME ITERATION
    private Episodes current_Episode;
    /// <summary>
    /// The path that current_Iteration comes from. PrepareNextIteration compares its path_ID with
    /// ongoing_Path to tell whether a choice or return has moved to another path.
    /// </summary>
    private Paths current_Path;
    private Iterations current_Iteration;
    private Decisions next_Decision;

    //USED FOR ANIMATION
    private bool active_Narator;
    /// <summary>
    /// The code sets one of these flags and clears whichever other one was set, so at most one is
    /// true. That one decides which panel slides off when a different speaker takes over.
    /// </summary>
    private bool active_Player;
    private bool active_Character;

    //USED FOR PROGRESS TRACK
    private int ongoing_Path;
    /// <summary>
    /// The reached position, written back to current_Episode by SaveProgress. After a choice or
    /// return it points ahead of current_Path until PrepareNextIteration catches up.
    /// </summary>
    private int ongoing_Iteration;

    //USED FOR STATE TRACK
    private int current_Talking;
    /// <summary>
    /// Paused blocks Update from playing on click. Only the pause and resume buttons change it.
    /// </summary>
    private GameState current_State;

    private void Start() {
        // Reset here because the pause menu sets it to 0 and On_ReplayButton reloads this scene
        // from that menu without restoring it.
        Time.timeScale = 1;

        SoundManager.instance.UpdateAudio();
        current_State = GameState.Running;

        // Text loading runs as a coroutine and is not awaited. Any language other than these two
        // loads nothing.
        switch (DataStorage.instance.language) {
            case Language.English:
                StartCoroutine(LocalizationManager.instance.LoadLocalizedText(Constants.LANGUAGE_EN));
            break;
            case Language.Serbian:
                StartCoroutine(LocalizationManager.instance.LoadLocalizedText(Constants.LANGUAGE_SR));
            break;
        }

        // Needs the chosen episode, its saved path and the saved iteration to exist in
        // DataStorage; Find has no fallback, and the next lines dereference each result.
        current_Episode = DataStorage.instance.episode_List.Find(ep => ep.episode_ID == DataStorage.instance.choosen_Episode);
        ongoing_Path = current_Episode.episode_Path;
        ongoing_Iteration = current_Episode.path_Iteration;

        current_Path = current_Episode.path_List.Find(p => p.path_ID == ongoing_Path);
        current_Iteration = current_Path.iteration_List.Find(it => it.iteration_ID == ongoing_Iteration);

        SetBackground();
        SoundManager.instance.PlayMusic(current_Iteration.background_ID);
        // The first step plays at once, without waiting for a click.
        PlayCurrentIteration();
    }

    private void Update() {
        // Acts on the button's release, and only while running and after the current line or
        // animation has reopened input.
        if(current_State != GameState.Paused && can_Proceed && Input.GetMouseButtonUp(0)) {
            PlayCurrentIteration();
        }
    }

    public void On_PauseButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        // WaitForSeconds runs on scaled time, so typing and the timed coroutines freeze until
        // resume sets it back to 1.
        Time.timeScale = 0;
        navigation_Panel.SetActive(true);
        pausePanel.SetActive(true);
        quitPanel.SetActive(false);
        SoundManager.instance.UpdateButtons();
        current_State = GameState.Paused;
    }

    public void On_MusicButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        SoundManager.instance.OnMusicButtonClicked();
    }

    public void On_SoundButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        SoundManager.instance.OnSoundButtonClicked();
    }

    public void On_QuitButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        pausePanel.SetActive(false);
        quitPanel.SetActive(true);
    }

    public void On_YesButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        // Time scale is restored before leaving so the home scene does not start frozen, and the
        // position is saved before the scene is unloaded.
        Time.timeScale = 1;
        SaveProgress();
        SceneManager.LoadScene(Constants.HOME_SCENE);
    }

    public void On_NoButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        quitPanel.SetActive(false);
        pausePanel.SetActive(true);
    }

    public void On_ResumeButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        Time.timeScale = 1;
        pausePanel.SetActive(false);
        navigation_Panel.SetActive(false);
        current_State = GameState.Running;
    }

    public void On_ReplayButton() {
        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        // Start reads these two fields on reload, so path 0, iteration 1 restarts the episode from
        // its beginning.
        current_Episode.episode_Path = 0;
        current_Episode.path_Iteration = 1;
        SceneManager.LoadScene(Constants.GAME_SCENE);
    }

    /// <summary>
    /// Typewriter effect: after a 0.5 s pause it reveals one more character every 0.025 s by
    /// inserting a transparent color tag after it. The hidden rest stays laid out, so line wrapping
    /// does not jump. Example: "Hi!" shows as "H&lt;tag&gt;i!", then "Hi&lt;tag&gt;!", then
    /// "Hi!&lt;tag&gt;", and then the loop ends.
    /// </summary>
    private IEnumerator TextWriter(string txt, TextMeshProUGUI text_Object) {
        
        text_Object.text = string.Empty;
        yield return new WaitForSeconds(0.5f);

        string newText = string.Empty;
        int currentIndex = 0;

        // Every occurrence of the Constants.PLAYER token is replaced with the stored player name;
        // text without the token is used unchanged.
        if(txt.Contains(Constants.PLAYER)) {
            newText = txt.Replace(Constants.PLAYER, DataStorage.instance.player_Name);
        }
        else {
            newText = txt;
        }

        while(currentIndex < newText.Length) {
            currentIndex++;
            text_Object.text = newText.Insert(currentIndex, "<color=#00000000>");
            yield return new WaitForSeconds(0.025f);
        }

        yield return new WaitForEndOfFrame();
        // Input reopens only after the full line is shown. current_Iteration is advanced at the
        // same moment, so the next click plays the following step rather than this one again.
        can_Proceed = true;
        can_Prepare_Next = true;
        PrepareNextIteration();
    }

    private void PlayCurrentIteration() {

        // Input stays blocked until this step's text writer or animation reopens it.
        can_Proceed = false;
        
        // The three dialogue kinds share one path. CHANGEBG swaps the background first, and CLOUD
        // changes only the text box sprite.
        if(current_Iteration.animation_ID == Constants.ANIMATION_NONE || current_Iteration.animation_ID == Constants.ANIMATION_CHANGEBG || current_Iteration.animation_ID == Constants.ANIMATION_CLOUD) {

            if(current_Iteration.animation_ID == Constants.ANIMATION_CHANGEBG) {
                SetBackground();
            }

            // character_ID 0 is the narrator and 1 is the player. Any other ID uses the shared
            // character panel.
            if(current_Iteration.character_ID == 0) {

                // When the narrator is not yet on screen, the background is centered, the previous
                // speaker is hidden and the narrator slides in before typing.
                if(!active_Narator) {

                    iTween.MoveTo(current_BgMultiple.gameObject, background_Middle.position, 0.5f);
                    
                    active_Narator = true;

                    if(active_Player) {
                        iTween.MoveTo(player, player_Inactive.position, 0.1f);
                        active_Player = false;
                    }
                    else if(active_Character) {
                        iTween.MoveTo(character, character_Inactive.position, 0.1f);
                        active_Character = false;
                    }

                    iTween.MoveTo(narator, narator_Active.position, 0.5f);

                    // dialogue_List must hold the English line at index 0 and the Serbian line at
                    // index 1. Only these two languages start a writer, and the writer is what
                    // sets can_Proceed back to true.
                    switch (DataStorage.instance.language) {
                        case Language.English:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], narator_Text));
                        break;
                        case Language.Serbian:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], narator_Text));
                        break;
                    }
                }
                else {
                    // The narrator is already showing, so only the new line is typed.
                    switch (DataStorage.instance.language) {
                        case Language.English:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], narator_Text));
                        break;
                        case Language.Serbian:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], narator_Text));
                        break;
                    }
                }
            }

            else if(current_Iteration.character_ID == 1) {

                // Portrait prefab path is CHARACTER + id + SLASH + outfit + SLASH + state. For
                // example, id 1, outfit 2, state 3 gives CHARACTER "1" SLASH "2" SLASH "3". The
                // prefab's SpriteRenderer sprite is copied into the UI Image below.
                var new_Image = Resources.Load(Constants.CHARACTER + current_Iteration.character_ID + Constants.SLASH + current_Iteration.outfit_ID + Constants.SLASH + current_Iteration.character_State_ID, typeof(GameObject)) as GameObject;
                
                if(current_Iteration.animation_ID == Constants.ANIMATION_CLOUD) {
                    player.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = textbox_Cloud;
                }
                else {
                    player.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = textbox_Normal;
                }

                // The player is not yet on screen, so the background shifts left, the previous
                // speaker is hidden, and the player slides in with the new portrait.
                if(!active_Player) {
                    iTween.MoveTo(current_BgMultiple.gameObject, background_Left.position, 0.5f);

                    active_Player = true;

                    if(active_Narator) {
                        iTween.MoveTo(narator, narator_Inactive.position, 0.1f);
                        active_Narator = false;
                    }
                    else if(active_Character) {
                        iTween.MoveTo(character, character_Inactive.position, 0.1f);
                        active_Character = false;
                    }

                    iTween.MoveTo(player, player_Active.position, 0.5f);
                    player.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = new_Image.GetComponent<SpriteRenderer>().sprite;

                    switch (DataStorage.instance.language) {
                        case Language.English:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], player_Text));
                        break;
                        case Language.Serbian:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], player_Text));
                        break;
                    }
                }
                else {

                    // The player is already showing, so only the portrait and the line change.
                    player.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = new_Image.GetComponent<SpriteRenderer>().sprite;

                    switch (DataStorage.instance.language) {
                        case Language.English:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], player_Text));
                        break;
                        case Language.Serbian:
                            StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], player_Text));
                        break;
                    }
                }
            }

            else {

                var new_Image = Resources.Load(Constants.CHARACTER + current_Iteration.character_ID + Constants.SLASH + current_Iteration.outfit_ID + Constants.SLASH + current_Iteration.character_State_ID, typeof(GameObject)) as GameObject;
                
                if(current_Iteration.animation_ID == Constants.ANIMATION_CLOUD) {
                    character.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = textbox_Cloud;
                }
                else {
                    character.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = textbox_Normal;
                }

                // The character panel is not on screen: the background shifts right and the
                // previous speaker is hidden before the panel comes in.
                if(!active_Character) {
                    iTween.MoveTo(current_BgMultiple.gameObject, background_Right.position, 0.5f);

                    active_Character = true;

                    if(active_Narator) {
                        iTween.MoveTo(narator, narator_Inactive.position, 0.1f);
                        active_Narator = false;
                    }
                    else if(active_Player) {
                        iTween.MoveTo(player, player_Inactive.position, 0.1f);
                        active_Player = false;
                    }

                    // current_Talking holds the character_ID last shown in the shared panel and
                    // starts at 0. For a different character, the panel snaps to its off-screen
                    // anchor and slides in again, so the swap reads as a new arrival.
                    if(current_Talking != current_Iteration.character_ID) {

                        current_Talking = current_Iteration.character_ID;
                        character.transform.position = character_Inactive.position;
                        character.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = new_Image.GetComponent<SpriteRenderer>().sprite;

                        iTween.MoveTo(character, character_Active.position, 0.5f);

                        switch (DataStorage.instance.language) {
                            case Language.English:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], character_Text));
                            break;
                            case Language.Serbian:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], character_Text));
                            break;
                        }
                    }
                    else {

                        // The same character is returning after another speaker, so it slides back
                        // in from where it was hidden.
                        character.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = new_Image.GetComponent<SpriteRenderer>().sprite;
                        iTween.MoveTo(character, character_Active.position, 0.5f);

                        switch (DataStorage.instance.language) {
                            case Language.English:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], character_Text));
                            break;
                            case Language.Serbian:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], character_Text));
                            break;
                        }
                    }
                }
                else {
                    
                    // The panel is already on screen but a different character now speaks, so it
                    // is snapped off and slid back in with the new portrait.
                    if(current_Talking != current_Iteration.character_ID) {

                        current_Talking = current_Iteration.character_ID;
                        character.transform.position = character_Inactive.position;
                        character.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = new_Image.GetComponent<SpriteRenderer>().sprite;

                        iTween.MoveTo(character, character_Active.position, 0.5f);

                        switch (DataStorage.instance.language) {
                            case Language.English:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], character_Text));
                            break;
                            case Language.Serbian:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], character_Text));
                            break;
                        }
                    }
                    else {
                        // The same character keeps talking, so only the portrait and the line
                        // change.
                        character.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = new_Image.GetComponent<SpriteRenderer>().sprite;

                        switch (DataStorage.instance.language) {
                            case Language.English:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], character_Text));
                            break;
                            case Language.Serbian:
                                StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], character_Text));
                            break;
                        }
                    }
                }
            }
        }

        else if(current_Iteration.animation_ID == Constants.ANIMATION_FLASH || current_Iteration.animation_ID == Constants.ANIMATION_END) {
            // FLASH and END share one coroutine, which branches on the animation_ID.
            StartCoroutine(FlashAnimation());
        }

        else if(current_Iteration.animation_ID == Constants.ANIMATION_ALARM) {
            StartCoroutine(AlarmAnimation());
        }

        else if(current_Iteration.animation_ID == Constants.ANIMATION_CHOOSER) {
            StartCoroutine(ChooserAnimation());
        }

        else if(current_Iteration.animation_ID == Constants.ANIMATION_RETURN) {
            // Runs synchronously. It either jumps to a decision's first target or falls through to
            // the flash transition.
            ReturnToPath();
        }

        else if(current_Iteration.animation_ID == Constants.ANIMATION_BGMULTIPLE) {
            StartCoroutine(ChangeBackgroundMultiple());
        }

        else if(current_Iteration.animation_ID == Constants.ANIMATION_BGSINGLE) {
            StartCoroutine(ChangeBackgroundSingle());
        }
    }

    /// <summary>
    /// Same path: step to ongoing_Iteration + 1 if that ID exists; otherwise nothing moves. New
    /// path, set by a choice or a return: load it and go to ongoing_Iteration without adding 1,
    /// because the caller already set the exact target. For example, ChooseNextPath(2, 1) gives
    /// path 2, iteration 1.
    /// </summary>
    private void PrepareNextIteration() {
        
        //prepearing next iteration
        if(can_Prepare_Next) {
            if(current_Path.path_ID == ongoing_Path) {
                if(current_Path.iteration_List.Exists(it => it.iteration_ID == (ongoing_Iteration + 1))) {
                    ongoing_Iteration++;
                    current_Iteration = current_Path.iteration_List.Find(it => it.iteration_ID == ongoing_Iteration);
                }
            }
            else {
                current_Path = current_Episode.path_List.Find(p => p.path_ID == ongoing_Path);
                if(current_Path.iteration_List.Exists(it => it.iteration_ID == ongoing_Iteration)) {
                    current_Iteration = current_Path.iteration_List.Find(it => it.iteration_ID == ongoing_Iteration);
                }
            }
            // Cleared even when no iteration was found, so only a caller that sets it again can
            // advance.
            can_Prepare_Next = false;
        }
    }

    private void SetBackground() {
        // The prefab is instantiated only so its SpriteRenderer sprite can be read. The copy is
        // destroyed at the end.
        var newBg = Instantiate(Resources.Load(Constants.BACKGROUND + current_Iteration.background_ID, typeof(GameObject))) as GameObject;

        // character_State_ID equal to BG_SINGLE selects the single-image layout; any other value
        // selects the multi-panel one, which is recentered.
        if(current_Iteration.character_State_ID == Constants.BG_SINGLE) {
            current_BgMultiple.gameObject.SetActive(false);
            current_BgSingle.gameObject.SetActive(true);
            current_BgSingle.sprite = newBg.GetComponent<SpriteRenderer>().sprite;
        }
        else {
            current_BgSingle.gameObject.SetActive(false);
            current_BgMultiple.gameObject.SetActive(true);
            current_BgMultiple.sprite = newBg.GetComponent<SpriteRenderer>().sprite;
            iTween.MoveTo(current_BgMultiple.gameObject, background_Middle.position, 0.1f);
        }

        // Music is keyed by the same background_ID, so every background set here also restarts its
        // track.
        SoundManager.instance.PlayMusic(current_Iteration.background_ID);
        Destroy(newBg.gameObject);
    }

    /// <summary>
    /// Called by the chooser buttons with the targets captured for that option. It jumps to the
    /// target, hides the chooser and plays the target at once, without a click.
    /// </summary>
    public void ChooseNextPath(int pathID, int iterID) {

        SoundManager.instance.PlaySound(SoundManager.instance.ClickSound);
        can_Proceed = false;
        
        ongoing_Path = pathID;
        ongoing_Iteration = iterID;

        can_Prepare_Next = true;
        PrepareNextIteration();

        iTween.MoveTo(chooser, chooser_Inactive.position, 0.1f);
        PlayCurrentIteration();
    }

    //ANIMATIONS
    private IEnumerator AlarmAnimation() {
        // Sets the background and loops the alarm on this object's AudioSource while the narrator
        // line types. It then waits at least 2 s, and after that until typing is done and a new
        // press occurs. By then TextWriter has already advanced current_Iteration, so the play
        // call runs the following step.
        can_Proceed = false;
        SetBackground();

        GetComponent<AudioSource>().clip = SoundManager.instance.Alarm;
        GetComponent<AudioSource>().Play();

        switch (DataStorage.instance.language) {
            case Language.English:
                StartCoroutine(TextWriter(current_Iteration.dialogue_List[0], narator_Text));
            break;
            case Language.Serbian:
                StartCoroutine(TextWriter(current_Iteration.dialogue_List[1], narator_Text));
            break;
        }

        yield return new WaitForSeconds(2f);
        // Waits for a press rather than a release, and the play call clears can_Proceed, so Update
        // ignores the release of that same click.
        yield return new WaitUntil(() => can_Proceed && Input.GetMouseButtonDown(0));
        
        GetComponent<AudioSource>().Stop();
        
        PlayCurrentIteration();
    }

    private IEnumerator ChooserAnimation() {
        can_Proceed = false;
        // The decision is matched by the current ongoing position. Its path_List, iteration_List
        // and heading lists are read in parallel by the same index.
        Decisions decision = current_Episode.decision_List.Find(dec => dec.path_ID == ongoing_Path && dec.path_Iteration == ongoing_Iteration);

        for(int a = 0; a < decision.path_List.Count; a++) {

            switch (DataStorage.instance.language) {
                case Language.English:
                    choices[a].gameObject.GetComponent<TextMeshProUGUI>().text = decision.headings_List_EN[a];
                break;
                case Language.Serbian:
                    choices[a].gameObject.GetComponent<TextMeshProUGUI>().text = decision.headings_List_SR[a];
                break;
            }

            // Copied into locals each pass because the lambda would otherwise capture the shared
            // loop variable a, and every button would use the last index.
            int nextPath = decision.path_List[a];
            int nextIter = decision.iteration_List[a];

            // Old listeners are removed so handlers from earlier choosers do not stack up on the
            // same button.
            choices[a].gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            choices[a].gameObject.GetComponent<Button>().onClick.AddListener(() => ChooseNextPath(nextPath, nextIter));
        }

        // Input stays blocked after the chooser slides in. Only a button press, through
        // ChooseNextPath, continues the story.
        iTween.MoveTo(chooser, chooser_Active.position, 0.5f);
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Pauses music, shows the end-of-episode or the flash interstitial, and fades the flash screen
    /// in over 2 s with the time scale ignored. After 2 s it sets the new background and hides
    /// whichever speaker is showing.
    /// </summary>
    private IEnumerator FlashAnimation() {
        SoundManager.instance.PauseMusic();
        can_Proceed = false;

        if(current_Iteration.animation_ID != Constants.ANIMATION_END) {
            AdvertisementManager.instance.ShowFlashInterstitial();
        }
        else if(current_Iteration.animation_ID == Constants.ANIMATION_END) {
            AdvertisementManager.instance.ShowEndEpisodeInterstitial();
        }

        flash_Screen.GetComponent<Image>().CrossFadeAlpha(0, 0.1f, true);
        flash_Screen.SetActive(true);
        flash_Screen.GetComponent<Image>().CrossFadeAlpha(1, 2f, true);

        yield return new WaitForSeconds(2);
        SetBackground();

        if(active_Narator) {
            iTween.MoveTo(narator, narator_Inactive.position, 0.1f);
            active_Narator = false;
        }
        else if(active_Player) {
            iTween.MoveTo(player, player_Inactive.position, 0.1f);
            active_Player = false;
        }
        else if(active_Character) {
            iTween.MoveTo(character, character_Inactive.position, 0.1f);
            active_Character = false;
        }

        if(current_Iteration.animation_ID == Constants.ANIMATION_END) {
            // The saved position is reset to the start, so replaying the finished episode begins
            // at path 0, iteration 1.
            current_Episode.episode_Path = 0;
            current_Episode.path_Iteration = 1;

            // The next episode is flagged for unlocking only if it exists and is still locked. An
            // unlocked next episode leaves both DataStorage fields untouched.
            if(DataStorage.instance.episode_List.Exists(ep => ep.episode_ID == current_Episode.episode_ID + 1)) {
                if(DataStorage.instance.episode_List.Find(e => e.episode_ID == current_Episode.episode_ID + 1).episode_Locked) {
                    DataStorage.instance.new_Episode_To_Unlock = true;
                    DataStorage.instance.episode_To_Unlock = current_Episode.episode_ID + 1;
                }
            }
            else {
                // There is no next episode, so no unlock is pending.
                DataStorage.instance.new_Episode_To_Unlock = false;
            }
            SaveLoadData.Save();
            SceneManager.LoadScene(Constants.HOME_SCENE);
        }
        else {
            // For a plain flash, the story advances and the next step is played before the flash
            // screen is hidden and the music restarts.
            can_Prepare_Next = true;
            PrepareNextIteration();
            PlayCurrentIteration();
            flash_Screen.SetActive(false);
            SoundManager.instance.PlayMusic(current_Iteration.background_ID);
        }
    }

    /// <summary>
    /// If a decision is registered at the current position, its first target (index 0) is the way
    /// back. Otherwise the code re-reads current_Path and current_Iteration from the ongoing
    /// position and runs the flash transition, which advances from there.
    /// </summary>
    private void ReturnToPath() {
        can_Proceed = false;

        if(current_Episode.decision_List.Exists(dec => dec.path_ID == ongoing_Path && dec.path_Iteration == ongoing_Iteration)) {
            Decisions decision = current_Episode.decision_List.Find(dec => dec.path_ID == ongoing_Path && dec.path_Iteration == ongoing_Iteration);
            ongoing_Path = decision.path_List[0];
            ongoing_Iteration = decision.iteration_List[0];
            can_Prepare_Next = true;
            PrepareNextIteration();
            PlayCurrentIteration();
        }
        else {
            // Here can_Prepare_Next is cleared so that FlashAnimation alone decides when to
            // advance, after the flash.
            current_Path = current_Episode.path_List.Find(p => p.path_ID == ongoing_Path);
            current_Iteration = current_Path.iteration_List.Find(it => it.iteration_ID == ongoing_Iteration);
            can_Prepare_Next = false;
            StartCoroutine(FlashAnimation());
        }
    }

    /// <summary>
    /// Hides the speaker and puts the new sprite in next_BgMultiple. It then drains the visible
    /// image's fillAmount by 0.025 every 0.025 s, which takes 40 steps or about 1 s, to reveal the
    /// new sprite. It copies that sprite back, restores the fill to 1 and plays the next step
    /// without a click.
    /// </summary>
    private IEnumerator ChangeBackgroundMultiple() {
        can_Proceed = false;
        var newBg = Instantiate(Resources.Load(Constants.BACKGROUND + current_Iteration.background_ID)) as GameObject;

        if(active_Narator) {
            iTween.MoveTo(narator, narator_Inactive.position, 0.1f);
            active_Narator = false;
        }
        else if(active_Player) {
            iTween.MoveTo(player, player_Inactive.position, 0.1f);
            active_Player = false;
        }
        else if(active_Character) {
            iTween.MoveTo(character, character_Inactive.position, 0.1f);
            active_Character = false;
        }

        next_BgSingle.gameObject.SetActive(false);
        next_BgMultiple.gameObject.SetActive(true);

        next_BgMultiple.sprite = newBg.GetComponent<SpriteRenderer>().sprite;

        iTween.MoveTo(current_BgMultiple.gameObject, background_Middle.position, 0.1f);

        // Coming from the single layout, the single image is drained and then replaced by the
        // multi-panel image showing the new sprite.
        if(current_BgSingle.gameObject.activeSelf) {
            while(current_BgSingle.fillAmount > 0) {
                current_BgSingle.fillAmount -= 0.025f;
                yield return new WaitForSeconds(0.025f);
            }
            // The fill is restored to 1 before the image is hidden, so the image is full again the
            // next time it is shown.
            current_BgSingle.fillAmount = 1;
            current_BgSingle.gameObject.SetActive(false);
            current_BgMultiple.gameObject.SetActive(true);
            current_BgMultiple.sprite = next_BgMultiple.sprite;
        }
        else if(current_BgMultiple.gameObject.activeSelf) {
            while(current_BgMultiple.fillAmount > 0) {
                current_BgMultiple.fillAmount -= 0.025f;
                yield return new WaitForSeconds(0.025f);
            }
            current_BgMultiple.sprite = next_BgMultiple.sprite;
            current_BgMultiple.fillAmount = 1;
        }

        yield return new WaitForEndOfFrame();
        SoundManager.instance.PlayMusic(current_Iteration.background_ID);
        can_Prepare_Next = true;
        PrepareNextIteration();
        PlayCurrentIteration();
    }

    private IEnumerator ChangeBackgroundSingle() {
        can_Proceed = false;
        // Works like ChangeBackgroundMultiple but ends in the single layout: the new sprite goes
        // into next_BgSingle and is copied into current_BgSingle after the drain.
        var newBg = Instantiate(Resources.Load(Constants.BACKGROUND + current_Iteration.background_ID)) as GameObject;

        if(active_Narator) {
            iTween.MoveTo(narator, narator_Inactive.position, 0.1f);
            active_Narator = false;
        }
        else if(active_Player) {
            iTween.MoveTo(player, player_Inactive.position, 0.1f);
            active_Player = false;
        }
        else if(active_Character) {
            iTween.MoveTo(character, character_Inactive.position, 0.1f);
            active_Character = false;
        }

        next_BgSingle.gameObject.SetActive(true);
        next_BgMultiple.gameObject.SetActive(false);

        next_BgSingle.sprite = newBg.GetComponent<SpriteRenderer>().sprite;

        if(current_BgSingle.gameObject.activeSelf) {
            while(current_BgSingle.fillAmount > 0) {
                current_BgSingle.fillAmount -= 0.025f;
                yield return new WaitForSeconds(0.025f);
            }
            current_BgSingle.fillAmount = 1;
            current_BgSingle.sprite = next_BgSingle.sprite;
        }
        else if(current_BgMultiple.gameObject.activeSelf) {
            while(current_BgMultiple.fillAmount > 0) {
                current_BgMultiple.fillAmount -= 0.025f;
                yield return new WaitForSeconds(0.025f);
            }
            current_BgMultiple.fillAmount = 1;
            current_BgMultiple.gameObject.SetActive(false);
            current_BgSingle.gameObject.SetActive(true);
            current_BgSingle.sprite = next_BgSingle.sprite;
        }

        yield return new WaitForEndOfFrame();
        SoundManager.instance.PlayMusic(current_Iteration.background_ID);
        can_Prepare_Next = true;
        PrepareNextIteration();
        PlayCurrentIteration();
    }

    //USED FOR GAME STATE
    public enum GameState { Paused, Running }

    //USED FOR SAVE/LOAD
    private void SaveProgress() {
        // Copies the reached position into the episode record and then writes storage, so a later
        // Start resumes here.
        current_Episode.episode_Path = ongoing_Path;
        current_Episode.path_Iteration = ongoing_Iteration;
        SaveLoadData.Save();
    }

    private void OnApplicationFocus(bool focus) {
        // Saves whenever the app loses focus, so a position is kept even if the app is closed
        // without using the quit menu.
        if(!focus) { SaveProgress(); }
    }
}
