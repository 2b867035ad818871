/*
 * Spawns the local player's cards by ID, making Instantiate copies of deck prototypes for the hand
 * and for new centre stacks, and deals blank cards to the opponent. After a one-second delay, the
 * opening deal uses the server's initial state in multiplayer; in solitaire it uses a hand saved
 * in PlayerPrefs or fresh draws from the deck manager. Each frame it commits the turn once the
 * hand has been emptied by wild-card discards alone. NewSolitaireTurn tops hand and centre back up
 * to five.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public ServerCommunication serverCommunicationManagerScript;
    public DragDropManager dragDropManagerScript;
    public ActionManager actionManagerScript;
    public DeckManager deckManagerScript;
    public GameManager gameManagerScript;
    public CameraTransitionManager cameraTransitionManagerScript;
    public GameObject optionsMenuPanel;
    public GameObject stackPrefab;
    public GameObject blankCardPrefab;
    public GameObject centre;
    /// <summary>
    /// Prototype cards: every lookup searches this list by cardID and spawns copies rather than
    /// moving its entries.
    /// </summary>
    public List<GameObject> deck = new List<GameObject>();
    public Transform playerHand;
    public bool isMyTurn;
    public int discardedWildCards;
    
    private void Awake()
    {
        // set up references to managers
        serverCommunicationManagerScript = GameObject.Find("Server Communication Manager").GetComponent<ServerCommunication>();
        isMyTurn = ServerCommunication.isMyTurn;
    }

    private void Start()
    {
        // When resuming after a disconnection, no opening deal is made here.
        if (!ServerCommunication.resumingDisconnection)
        {
            StartCoroutine(DelayInitialDrawing());
        }
    }

    private void Update()
    {
        // At least one wild card discarded, an empty hand and no number card played mean the hand
        // was cleared by discards alone. The count persists until ResetDiscardedWildCards is
        // called.
        if (discardedWildCards >= 1 && playerHand.childCount == 0 && !dragDropManagerScript.hasPlayedNumberCard)
        {
            Debug.Log("Discarded whole hand, turn over...");
            actionManagerScript.Commit();
        }
    }

    public void DiscardWildCard()
    {
        discardedWildCards++;
    }

    public void ResetDiscardedWildCards()
    {
        discardedWildCards = 0;
    }

    IEnumerator DelayInitialDrawing()
    {
        yield return new WaitForSeconds(1);
        if (gameManagerScript.currentScene == currentScene.MULTIPLAYER)
        {
            isMyTurn = ServerCommunication.isMyTurn;
            DrawCards(ServerCommunication.initialState.playerCards);
            DealCardsToOpponent(5);
            DealCardsToCentre("DealToCentre", ServerCommunication.initialState.centreCards);
        }
        else
        {
            // sets starting state for solitaire turn
            isMyTurn = true;
            int[] playerCards;
            int[] centreCards;
            
            // checks if it's resuming a game
            if (PlayerPrefsHandler.HasValueSaved(GameManager.HAND_IDS_KEY))
            {
                // Both saved keys are read and then deleted, so a saved hand is restored once.
                // Empty entries are dropped, so "12,7,,3," gives [12, 7, 3]; any other non-numeric
                // entry makes int.Parse throw.
                playerCards = PlayerPrefsHandler.GetStringValue(GameManager.HAND_IDS_KEY)
                    .Split(',', StringSplitOptions.None)
                    .Where(s => !string.IsNullOrEmpty(s))
                    .Select(int.Parse)
                    .ToArray();

                centreCards = PlayerPrefsHandler.GetStringValue(GameManager.CENTRE_IDS_KEY)
                    .Split(',', StringSplitOptions.None)
                    .Where(s => !string.IsNullOrEmpty(s))
                    .Select(int.Parse)
                    .ToArray();

                PlayerPrefsHandler.DeleteKey(GameManager.HAND_IDS_KEY);
                PlayerPrefsHandler.DeleteKey(GameManager.CENTRE_IDS_KEY);
            }
            else
            {
                playerCards = deckManagerScript.DrawCardIDs(5).ToArray();
                centreCards = deckManagerScript.DrawCardIDs(5).ToArray();
            }
            
            DrawCards(playerCards);
            DealCardsToCentre("DealToCentre", centreCards);
        }
    }

    /// <summary>
    /// Spawns cards the same way as DrawCards, then by default also deals the server's initial
    /// centre cards, whichever cards were drawn.
    /// </summary>
    public void DrawCardWithAnimation(int[] cardsToDraw, bool shouldDealToCentre = true)
    {
        foreach (int drawnCard in cardsToDraw)
        {
            foreach (GameObject card in deck)
            {
                if (card.GetComponent<CardController>().card.cardID == drawnCard)
                {
                    var drawnCardCopy = Instantiate(card);
                    drawnCardCopy.GetComponent<CardController>().animationController.Play("DrawCard");
                    drawnCardCopy.GetComponent<CardController>().isAnimating = true;
                }
            }
        }

        if (shouldDealToCentre)
        {
            DealCardsToCentre("DealToCentre", ServerCommunication.initialState.centreCards);
        }
    }

    public void DrawCards(int[] cardsToDraw)
    {
        // Every deck entry with a matching cardID is copied. Duplicate IDs in the input give
        // duplicate cards, and IDs absent from the deck are skipped silently.
        foreach (int drawnCard in cardsToDraw)
        {
            foreach (GameObject card in deck)
            {
                if (card.GetComponent<CardController>().card.cardID == drawnCard)
                {
                    var drawnCardCopy = Instantiate(card);
                    drawnCardCopy.GetComponent<CardController>().animationController.Play("DrawCard");
                    drawnCardCopy.GetComponent<CardController>().isAnimating = true;
                }
            }
        }
    }

    public void DealCardsToOpponent(int cardsToDraw)
    {
        for (int i = 0; i < cardsToDraw; i++)
        {
            var instance = Instantiate(blankCardPrefab);
            // With its collider off, an opponent's blank card cannot be hit by raycasts or clicks.
            instance.GetComponent<BoxCollider>().enabled = false;
            instance.GetComponent<CardController>().animationController.Play("DealToOpponent");
        }
    }

    public void DealCardsToCentre(string animation, int[] cardIDs)
    {
        foreach (int drawnCard in cardIDs)
        {
            foreach (GameObject card in deck)
            {
                if (card.GetComponent<CardController>().card.cardID.Equals(drawnCard))
                {
                    // One new stack per matched ID. The stack's starting and current operation and
                    // value are seeded from the card, so an unbuilt stack equals its single card.
                    var stack = Instantiate(stackPrefab, this.centre.transform, true);
                    stack.transform.position = Vector3.zero;

                    var stackScript = stack.GetComponent<Stack>();
                    var cardScript = card.GetComponent<CardController>();
                    stackScript.startingOperation = cardScript.card.operation;
                    stackScript.operation = cardScript.card.operation;
                    stackScript.startingValue = cardScript.card.value;
                    stackScript.value = cardScript.card.value;

                    var drawnCardCopy = Instantiate(card, stack.transform);
                    drawnCardCopy.GetComponent<Animation>().Play(animation);
                    drawnCardCopy.transform.SetParent(stack.transform, false);
                    drawnCardCopy.GetComponent<CardController>().wasPlayed = true;
                    drawnCardCopy.GetComponent<BoxCollider>().enabled = false;
                    
                    // Stops at the first matching deck entry, unlike DrawCards, so each ID yields
                    // exactly one stack.
                    break;
                }
            }
        }
        // Runs once after all stacks exist. The coroutine is started on this component, so it
        // stops if this object is disabled or destroyed.
        StartCoroutine(gameManagerScript.DelayReorderCentre());
    }

    public GameObject GetCard(int ID)
    {
        foreach (var card in deck)
        {
            if (card.GetComponent<CardController>().card.cardID.Equals(ID))
            {
                return card;
            }
        }

        return null;
    }

    public void NewSolitaireTurn()
    {
        // Tops both areas up to five. With 2 cards in hand, 3 IDs are drawn; centre.childCount
        // counts stacks, so a centre holding 4 stacks gets 1 new stack.
        int cardsNeeded = 5 - playerHand.childCount;
        var newPlayerCardIDs = deckManagerScript.DrawCardIDs(cardsNeeded).ToArray();
        DrawCards(newPlayerCardIDs);
        int cardsNeededForCentre = 5 - centre.transform.childCount;
        var newCentreCardIDs = deckManagerScript.DrawCardIDs(cardsNeededForCentre).ToArray();
        DealCardsToCentre("DealToCentre", newCentreCardIDs);
    }

    public void SurrenderMatch()
    {
        SurrenderMessage msg = new SurrenderMessage();
        msg.myUID = ServerCommunication.userID;
        serverCommunicationManagerScript.SendMessageToServer("surrender", msg);
        optionsMenuPanel.SetActive(false);
    }
}
