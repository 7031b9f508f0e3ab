/// <summary>
/// Holds the game's shared compile-time values: the language file names, the scene names, the token
/// for the player's name, resource folder prefixes, the integer codes for iteration animations and
/// the background names. Background names double as resource names under BACKGROUND.
/// </summary>
public static class Constants {
    //LANGUAGE FILES, IN STREAMING ASSETS
    public const string LANGUAGE_EN = "localizedText_en.txt";
    public const string LANGUAGE_SR = "localizedText_sr.txt";

    //SCENES
    public const string HOME_SCENE = "Home";
    public const string GAME_SCENE = "Game";

    //REPLACED BY THE PLAYER'S NAME
    public const string PLAYER = "PLAYER";

    //RESOURCE PATHS
    public const string CHARACTER = "Characters/";
    /// <summary>
    /// Joins path segments after CHARACTER, as in the tests' Characters/1/0/0 sprite paths.
    /// </summary>
    public const string SLASH = "/";
    public const string BACKGROUND = "Backgrounds/";

    //CHARACTER STATE OF AN ITERATION WHOSE BACKGROUND IS SINGLE
    public const int BG_SINGLE = 1;

    //ANIMATIONS
    public const int ANIMATION_NONE = 0;
    /// <summary>
    /// The codes are plain ints, so episode data stores these numbers. Renumbering one changes what
    /// existing data means.
    /// </summary>
    public const int ANIMATION_CHANGEBG = 1;
    public const int ANIMATION_CLOUD = 2;
    public const int ANIMATION_FLASH = 3;
    public const int ANIMATION_END = 4;
    public const int ANIMATION_ALARM = 5;
    public const int ANIMATION_CHOOSER = 6;
    public const int ANIMATION_RETURN = 7;
    public const int ANIMATION_BGMULTIPLE = 8;
    public const int ANIMATION_BGSINGLE = 9;

    //BACKGROUNDS
    public const string BG_CAFE = "Cafe";
    /// <summary>
    /// The tests show that the music follows the background: CafeEntrance plays cafe and Gondola
    /// plays venice, while a name with no match keeps the current music.
    /// </summary>
    public const string BG_CAFE_ENTRANCE = "CafeEntrance";
    public const string BG_ROOM = "Room";
    public const string BG_HOTEL_ROOM = "HotelRoom";
    public const string BG_RECEPTION = "Reception";
    public const string BG_HOUSE = "House";
    public const string BG_HOTEL = "Hotel";
    public const string BG_PARTY = "Party";
    public const string BG_AIRPORT = "Airport";
    public const string BG_INSIDE_PLANE = "InsidePlane";
    public const string BG_VENICE = "Venice";
    public const string BG_BOUTIQUE = "Boutique";
    public const string BG_GONDOLA = "Gondola";
}
