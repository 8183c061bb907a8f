/// <summary>
/// Enumerations for control schemes and game states; COUNT equals the number of control types.
/// </summary>
public enum ControlTypes
{
    Swipe,
    Tap,
    COUNT
}

public enum GameStates
{
    Play,
    Pause,
    GameOver,
    RetryEjectPanel,
    MainMenu
}
