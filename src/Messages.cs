/*
 * Plain classes with public fields only, grouped by region into the messages exchanged with the
 * game server: handshake, turn actions and undos, resuming after a disconnection, friends,
 * history, starting games and popups. ServerMessage is the envelope, holding a type string and an
 * untyped payload. Card fields hold integer card IDs or positions. In the shown code,
 * PlayerManager matches the IDs against deck cards and builds SurrenderMessage, and
 * MainMenuManager copies LastSavedLevel into saved settings.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServerMessage
{
    public string gameSession;
    public string messageType;
    /// <summary>
    /// Typed as object, so whoever reads it must pick the payload's concrete shape from
    /// messageType.
    /// </summary>
    public object data;
}

# region HandshakeMessages

public class ConnectedMessage
{
    public bool isStudent;
    public bool lockMultiplayer;
    public bool hasValidVersion;
}

public class MatchData
{
    public string sessionID;
    public string opponentName;
}

public class InitialState
{
    /// <summary>
    /// Card IDs that PlayerManager matches against each deck card's cardID; each centreCards entry
    /// becomes one centre stack.
    /// </summary>
    public int[] playerCards;
    public int[] centreCards;
    public bool isMyTurn;
    public string checksum;
}
public class NewChecksum
{
    public string checksum;
}

# endregion

# region GameplayMessages

public class DiscardMessage
{
    public int cardPositionInHand;
    public int cardID;
    public float targetPosX;
    public float targetPosY;
    public float targetPosZ;
}

public class BuildMessage
{
    public int cardID;
    public int cardPositionInHand;
    public int stackIndexInCentre;
}

public class JoinMessage
{
    public int selectedStackIndexInCentre;
    public int otherStackIndexInCentre;
}

public class AddCardToTakeAreaMessage
{
    public int cardID;
    public int cardPositionInHand;
}

public class AddStackToTakeAreaMessage
{
    public int stackIndexInCentre;
}

public class EndTurnMessage
{
    /// <summary>
    /// An array of IDs here, whereas StartTurnMessage.drawnCards is a single int, so the two fields
    /// need separate handling.
    /// </summary>
    public int[] drawnCards;
    public bool isMyTurn;
    public bool isDeckEmpty;
    public int score;
}

public class StartTurnMessage
{
    public int drawnCards;
    public bool isMyTurn;
    public bool isLastTurn;
    public bool isDeckEmpty;
    public bool opponentHasTaken;
    public int score;
    public string checksum;
}

public class UndoDiscardMessage
{
    public int cardID;
    public int currentIndex;
    public int previousIndex;
    public string checksum;
}

public class UndoAddToTakeAreaMessage
{
    public int currentIndex;
    public int previousIndex;
    public string previousParent;
    public string checksum;
}

public class UndoBuildMessage
{
    public int cardID;
    public int currentIndex;
    public int previousIndex;
    public StackState otherStack;
    public string checksum;
}

public class UndoJoinMessage
{
    public int currentIndex;
    public int previousIndex;
    public int previousIndexOther;
    public StackState selectedStack;
    public StackState otherStack;
    public string checksum;
}

public class EndGameMessage
{
    public int winnerScore;
    public int loserScore;
    public int winnerCards;
    public int loserCards;
    public bool matchSurrendered;
    public string lastTakeName;
    public int lastTakeScore;
    public string penaltyName;
    public int penaltyScore;
    public string bonusName;
    /// <summary>
    /// The shown code only tests victoryConditions for containing "cards", which selects card-count
    /// scoring instead of points.
    /// </summary>
    public string victoryConditions;
}

public class TieMessage
{
    public int score;
}

# endregion

#region Resuming Disconnection

public class ResumeGameMessage
{
    public string opponentName;
    public int[] playerCards;
    /// <summary>
    /// A single number, unlike playerCards, which lists IDs.
    /// </summary>
    public int opponentCards;
    public int playerScore;
    public int opponentScore;
    public StackState[] centrePiles;
    public bool isMyTurn;
    public string sessionID;
    public string checksum;
    public bool hasPlayedNumberCard;
    public string victoryConditions;
}

#endregion

#region FriendsListMessages

public class FriendEntryMessage
{
    public string name;
    public string uid;
}

public class FriendsListMessage
{
    public FriendEntryMessage[] friends;
}

#endregion

#region HistoryMessages

public class HistoryEntryMessage
{
    public string playerName;
    public List<string> actions;
    public List<List<string>> details;
}

#endregion

#region GameStartingMessages

public class InvitationSentMessage
{
    public string myName;
    public string myUID;
    public string opponentUID;
    public bool subtraction;
    public bool multAndDiv;
    public bool simpleFraction;
    public bool complexFraction;
    public bool index;
    public string victoryConditions;
}

public class InvitationReceivedMessage
{
    public string opponentName;
    public string opponentUID;
    public bool subtraction;
    public bool multAndDiv;
    public bool simpleFraction;
    public bool complexFraction;
    public bool index;
    public string victoryConditions;
}

public class InvitationAcceptedMessage
{
    public string myUID;
    public string opponentUID;
    /// <summary>
    /// This message carries a different set of operation flags from the other invitation messages:
    /// separate multiplication and division, a single fraction flag, and root.
    /// </summary>
    public bool subtraction;
    public bool multiplication;
    public bool division;
    public bool fraction;
    public bool root;
    public bool index;
    public string victoryConditions;
}

public class InvitationDeclinedMessage
{
    public string opponentUID;
}

public class PlayBotMessage
{
    public string myUID;
    public bool subtraction;
    public bool multAndDiv;
    public bool simpleFraction;
    public bool complexFraction;
    public bool index;
    public string victoryConditions;
}

public class SurrenderMessage
{
    public string myUID;
}

public class LastSavedLevel
{
    public string victoryConditions;
    /// <summary>
    /// MainMenuManager.LoadLastSavedLevel stores these under subtraction,
    /// multiplicationAndDivision, simpleFraction, complexFraction and indices.
    /// </summary>
    public bool subtraction;
    public bool multAndDiv;
    public bool simpleFraction;
    public bool complexFraction;
    public bool index;
}

#endregion

#region Popup Panel Messages
public class GameCode
{
    /// <summary>
    /// Unsigned, so a code can never be negative.
    /// </summary>
    public uint code;
}

public class ExistingGameMessage
{
    public string sessionID;
}

public class GenericErrorMessage
{
    public string message;
}

public class PausedGameData
{
    public string sessionID;
}
#endregion
