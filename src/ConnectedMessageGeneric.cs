/// <summary>
/// Handshake data the client sends in its "connected" message: who the player is and which game
/// version is running.
/// </summary>
public class ConnectedMessage<TUserID, TPlayerName, TVersion>
{
    public TUserID userID;
    public TPlayerName playerName;
    public TVersion version;

    public ConnectedMessage(TUserID userID, TPlayerName playerName, TVersion version)
    {
        this.userID = userID;
        this.playerName = playerName;
        this.version = version;
    }
}
