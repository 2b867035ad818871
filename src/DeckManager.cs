/*
 * Builds one shuffled deck when the scene starts and then hands cards out from it. Start reads
 * five saved flags through DataHandler, replacing whatever the inspector held, and CreateDeck then
 * appends the number cards plus each enabled group before shuffling. DrawCardIDs takes cards from
 * the end of the list and returns only their card IDs. SetupCentre takes cards from the front,
 * returns the objects themselves and refreshes the count text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeckManager : MonoBehaviour
{
    [Header("-- OPTIONS TO INCLUDE IN DECK --")]
    public bool subtraction;
    public bool multiplicationAndDivision;
    public bool simpleFraction;
    public bool complexFraction;
    public bool indices;
    public GameObject playerHand;
    public GameObject opponentHand;
    public GameObject centre;
    public GameObject stackPrefab;

    public Transform deckPosition;
    public Text cardsLeftText;

    [Header("-- CARDS INCLUDED IN CURRENT GAME --")]

    public List<GameObject> deck = new List<GameObject>();

    [Header("-- AVAILABLE CARDS --")]

    public List<GameObject> numberCards = new List<GameObject>();
    public List<GameObject> subtractionCards = new List<GameObject>();
    public List<GameObject> mulDivCards = new List<GameObject>();
    public List<GameObject> simpleFractionCards = new List<GameObject>();
    public List<GameObject> complexFractionCards = new List<GameObject>();
    public List<GameObject> indicesCards = new List<GameObject>();

    private bool isFirstDeal = true;

    void Start()
    {
        // The flags must be loaded before CreateDeck runs, because it reads them to choose which
        // groups go into the deck.
        subtraction = DataHandler.GetData("subtraction");
        multiplicationAndDivision = DataHandler.GetData("multiplicationAndDivision");
        simpleFraction = DataHandler.GetData("simpleFraction");
        complexFraction = DataHandler.GetData("complexFraction");
        indices = DataHandler.GetData("indices");

        CreateDeck();

    }
    void CreateDeck()
    {
        //Will always include number cards at the default
        deck.AddRange(numberCards);

        if (subtraction)
        {
            deck.AddRange(subtractionCards);
        }

        if (multiplicationAndDivision)
        {
            deck.AddRange(mulDivCards);
        }

        if (simpleFraction)
        {
            deck.AddRange(simpleFractionCards);
        }

        if (complexFraction)
        {
            deck.AddRange(complexFractionCards);
        }
        if (indices)
        {
            deck.AddRange(indicesCards);
        }

        ShuffleDeck(deck);

    }
    /// <summary>
    /// Each position i is swapped with a random index from i to Count-1, since the integer Range
    /// excludes its maximum. With 3 cards, i=0 picks from 0–2, i=1 picks from 1–2, and i=2 can only
    /// swap with itself.
    /// </summary>
    void ShuffleDeck(List<GameObject> deck)
    {
        for (int i = 0; i < deck.Count; i++)
        {
            GameObject temp = deck[i];
            int randomIndex = UnityEngine.Random.Range(i, deck.Count);
            deck[i] = deck[randomIndex];
            deck[randomIndex] = temp;
        }
    }
    void DisplayCardsLeft()
    {
        cardsLeftText.text = deck.Count.ToString();
    }
    public List<int> DrawCardIDs(int cardsToDraw)
    {

        List<int> drawnCardIDs = new List<int>();

        int cardsToTake = cardsToDraw;
        // Caps the draw at what is left, so asking for 7 cards with 5 left takes 5, and asking for
        // 0 or fewer returns an empty list.
        if(cardsToDraw >= deck.Count)
        {
            cardsToTake = deck.Count;
        }

        int lastCardIndex = deck.Count - 1;
        // Removing from the highest index downwards keeps the lower indices valid. With 5 cards
        // and a draw of 3, i runs 4, 3, 2, and the IDs come back top card first.
        for (int i = lastCardIndex; i > lastCardIndex - cardsToTake; i--)
        {
            drawnCardIDs.Add(deck[i].GetComponent<CardController>().card.cardID);
            deck.RemoveAt(i);
        }

        return drawnCardIDs;
    }
    public List<GameObject> SetupCentre(int cardsToDraw)
    {
        List<GameObject> centreCards = new List<GameObject>();

        for (int i = 0; i < cardsToDraw; i++)
        {
            // Always takes index 0, so the centre is dealt from the opposite end to DrawCardIDs,
            // and only this method refreshes the cards-left text.
            centreCards.Add(deck[0]);


            deck.RemoveAt(0);
        }

        DisplayCardsLeft();

        return centreCards;
    }
}
