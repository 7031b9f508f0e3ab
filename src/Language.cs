/// <summary>
/// Text languages; Boot reads one from its second argument, ignoring case.
/// </summary>
public enum Language { English, Serbian }
