/// <summary>
/// The kind of game the loaded scene plays.
/// </summary>
public enum currentScene
{
    // game against another player through the server
    MULTIPLAYER,
    // game played alone
    SOLITAIRE,
    // Speed Maths game, the only one that lets a card be discarded to the table
    SPEEDMATHS
}
