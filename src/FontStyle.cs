/*
 * Lists the named text styles that the font code draws; Text stores one of these values and passes
 * it straight to Font.Draw, so every entry names something the font can render.
 */
namespace SpaceTaxi
{
    /// <summary>
    /// Declaration order fixes each member's underlying integer, starting at Score as 0.
    /// </summary>
    public enum FontStyle
    {
        // game font
        Score,
        WeaponLarge,
        WeaponSmall,
        GameCountDown,
        GamePlayerNames,
        ScoreButtons,
        WeaponIcons,
        HealthBar,
        ShipNames,
        StartGame,
        Options,
        Credits,
        Continue,
        NewGame,
        TwoPlayers,
        Multiplayer,
        PressStart,
        LevelOne,
        LevelTwo,
        LevelThree,
        LevelFour,
        LevelFive,
        LevelSix,
        LevelSeven,
        LevelEight,
        LevelNine,
        LevelTen,
        LevelEleven,
        LevelTwelve,
        NextLevel,
        MainMenu,
        TryAgain,
        Resume,
        Restart,
        SmallOptions,
        Star,
        Invisible,
        Purchase,
        exit,
    }
}
