/*
 * Scores a solitaire take. CalculateScore sums seven checklist functions over the take area's
 * children, plus a check on whether the centre is empty. A child whose name contains "Stack" is a
 * built stack whose children are cards; any other child is a single card. The sum is added to
 * totalPoints, and the score text then shows either that total or, in card-count mode, a fresh
 * count of the cards taken. The mode is read once from "isForPoints" in Start.
 */
using System;
using TMPro;
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
    public Transform takeArea;
    public Transform centre;
    public Transform winPile;
    public TextMeshProUGUI scoreText;
    public int totalPoints;
    public int totalCardsInWinPile;
    public bool isForPoints;
    
    private void Start()
    {
        isForPoints = DataHandler.GetData("isForPoints");
    }

    public void CalculateScore()
    {
        int newScore = 0;
        
        newScore += ChecklistItem1();
        newScore += ChecklistItem2();
        newScore += ChecklistItem3();
        newScore += ChecklistItems4and5();
        newScore += ChecklistItems6and7();
        newScore += ChecklistItems8and9();
        newScore += ChecklistItem10();

        // Scores accumulate across calls; nothing in this class resets totalPoints.
        totalPoints += newScore;
        DelayedUpdateScoreText();
    }
   
    // 1 point for each card taken
    int ChecklistItem1()
    {
        // ChecklistItem2 adds this one back, so together the two give the take-area children plus
        // the cards inside stacks. For example, one loose card and a 3-card stack give 1 + 4 = 5.
        return takeArea.childCount - 1;
    }

    /// <summary>
    /// Counts every card inside each stack, plus one.
    /// </summary>
    int ChecklistItem2()
    {
        int score = 0;
        foreach (Transform card in takeArea)
        {
            if (card.name.Contains("Stack"))
            {
                score += card.childCount;
            }
        }
        score += 1;
        return score;
    }
    
    // 10 extra points for each wildcard
    // 5 extra points for red ace or 15 in take area
    // 2 extra points for black ace or 1 in take area
    int ChecklistItem3()
    {
        int score = 0;
        foreach (Transform card in takeArea)
        {
            // Inside stacks, a card with a non-empty operation earns 10 and skips the ace check.
            // Loose cards get only the 1-or-15 check, never the wildcard bonus. Red is judged by
            // the object's name, not card.color.
            if (card.name.Contains("Stack")) 
            {
                foreach (Transform subCard in card)
                {
                    if (subCard.GetComponent<CardController>().card.operation != "")
                    {
                        score += 10;
                    }
                    else if (subCard.GetComponent<CardController>().card.value is 1.0f or 15.0f)
                    {
                        if (subCard.name.Contains("Red"))
                        {
                            score += 5;
                        }
                        else score += 2;
                    }
                }
            }
            else
            {
                if (card.GetComponent<CardController>().card.value is 1.0f or 15.0f)
                {
                    if (card.name.Contains("Red"))
                    {
                        score += 5;
                    }
                    else score += 2;
                }
            }
        }
        return score;
    }

    int ChecklistItems4and5()
    {
        int score = 0;
        foreach (Transform stack in takeArea)
        {
            if (stack.name.Contains("Stack"))
            {
                // Only stacks score here: five or more cards earn 5, exactly four earn 2, fewer
                // earn nothing.
                if (stack.childCount >= 5)
                {
                    score += 5;
                }
                else if (stack.childCount >= 4)
                {
                    score += 2;
                }
            }
        }
        return score;
    }

    int ChecklistItems6and7()
    {
        int score = 0;
        foreach (Transform stack in takeArea)
        {
            // Counters restart for every take-area child, so loose cards leave them at zero and
            // score nothing.
            int numberCardCount = 0;
            int subtractionCount = 0;
            int divisionCount = 0;
            int multiplicationCount = 0;
            
            if (stack.name.Contains("Stack")) 
            {
                // The listed decimal values are moved to the end of the stack so they are counted
                // after the other operations. This also changes the sibling order of the scene
                // objects; walking down keeps each move from skipping the card after it.
                for (int i = stack.childCount - 1; i >= 0; i--)
                {
                    CardController childCard = stack.GetChild(i).GetComponent<CardController>();
                    if (childCard.card.value == 0.4f || childCard.card.value == 0.6f || childCard.card.value == 23f || childCard.card.value == 0.75f || childCard.card.value == 0.8f || childCard.card.value == 1.5f || childCard.card.value == 2.5f)
                    {
                        childCard.transform.SetAsLastSibling();
                    }
                }
                
                foreach (Transform subCard in stack)
                {
                    // Branch order matters: a card with no operation is a number card whatever its
                    // name. The rest are classified by name, so a name containing none of the five
                    // words adds to no counter.
                    if (subCard.GetComponent<CardController>().card.operation == "")
                    {
                        numberCardCount += 1;
                    }
                    else if (subCard.name.Contains("Subtract"))
                    {
                        subtractionCount += 1;
                    }
                    else if (subCard.name.Contains("Divide"))
                    {
                        divisionCount += 1;
                    }
                    else if (subCard.name.Contains("Multiply"))
                    {
                        multiplicationCount += 1;
                    }
                    else if (subCard.name.Contains("Decimal"))
                    {
                        CardController cardScript = subCard.GetComponent<CardController>(); 
                        // The first value list always counts as division. The second list is the
                        // set moved to the end above, so every other card has already been counted
                        // when these are reached. Each one fills the division slot if there is
                        // none yet and a multiplication exists, otherwise it counts as
                        // multiplication. With one Multiply card and two such decimals, the first
                        // becomes division and the second multiplication.
                        if (cardScript.card.value == 0.1f || cardScript.card.value == 0.125f || cardScript.card.value == 0.2f || cardScript.card.value == 0.25f || cardScript.card.value == 13 || cardScript.card.value == 0.5)
                        { 
                            divisionCount += 1;
                        } else if (cardScript.card.value == 0.4f || cardScript.card.value == 0.6f || cardScript.card.value == 23f || cardScript.card.value == 0.75f || cardScript.card.value == 0.8f || cardScript.card.value == 1.5f || cardScript.card.value == 2.5f)
                        { 
                            if (divisionCount == 0 && multiplicationCount >= 1)
                            {
                                divisionCount += 1;
                            }
                            else
                            {
                                multiplicationCount += 1;
                            }
                        }
                    }
                    else if (subCard.name.Contains("Power"))
                    {
                        multiplicationCount += 1;
                    }
                    else if (subCard.name.Contains("Root"))
                    {
                        divisionCount += 1;
                    }
                }
                // All four categories earn 10 and any three earn 5, with number cards counting
                // only when there are at least two. For example, two number cards, one Subtract
                // and one Multiply card give 5.
                if (numberCardCount > 1 && subtractionCount > 0 && divisionCount > 0 && multiplicationCount > 0)
                {
                    score += 10;
                } else if (numberCardCount > 1 && subtractionCount > 0 && multiplicationCount > 0
                           || numberCardCount > 1 && subtractionCount > 0 && divisionCount > 0
                           || numberCardCount > 1 && multiplicationCount > 0 && divisionCount > 0
                           || subtractionCount > 0 && multiplicationCount > 0 && divisionCount > 0)
                {
                    score += 5;
                }
            }
        }
        return score;
    }

    int ChecklistItems8and9()
    {
        int score = 0;

        // Only the last non-stack card in the take area is used. If none exists, lastCard stays
        // null and only the stack's own colours count.
        Card lastCard = null; 
        foreach (Transform card in takeArea)
        {
            if (!card.name.Contains("Stack"))
            {
                lastCard = card.GetComponent<CardController>().card;
            }
        }
        
        foreach (Transform stack in takeArea)
        {
            float blues = 0f;
            float greens = 0f;
            float oranges = 0f;
            float reds = 0f;
            
            // Only stacks of four or more cards gather colours; for anything else the counters
            // stay zero and neither condition below is met.
            if (stack.name.Contains("Stack") && stack.childCount >= 4) 
            {
                foreach (Transform subCard in stack)
                {
                    CardController cardScript = subCard.GetComponent<CardController>();
                    if (cardScript.card.color.Contains("Blue"))
                    {
                        blues++;
                    } else if (cardScript.card.color.Contains("Green"))
                    {
                        greens++;
                    } else if (cardScript.card.color.Contains("Orange"))
                    {
                        oranges++;
                    } else if (cardScript.card.color.Contains("Red"))
                    {
                        reds++;
                    }
                }

                // The same last loose card is added to every qualifying stack.
                if (lastCard != null)
                {
                    if (lastCard.color.Contains("Blue"))
                    {
                        blues++;
                    } else if (lastCard.color.Contains("Green"))
                    {
                        greens++;
                    } else if (lastCard.color.Contains("Orange"))
                    {
                        oranges++;
                    } else if (lastCard.color.Contains("Red"))
                    {
                        reds++;
                    }
                }
            }
            
            // Five points for all four colours, or for exactly one of them. Four blue cards plus a
            // blue last card score 5; with a green last card they score 0. Colours containing none
            // of the four names are ignored.
            if (blues > 0f && greens > 0f && oranges > 0f && reds > 0f)
            {
                score += 5;
            } else if(blues > 0f && greens == 0f && oranges == 0f && reds == 0f 
                      || blues == 0f && greens > 0f && oranges == 0f && reds == 0f
                      || blues == 0f && greens == 0f && oranges > 0f && reds == 0f
                      || blues == 0f && greens == 0f && oranges == 0f && reds > 0f)
            {
                score += 5;
            }
        }
        return score;
    }

    int ChecklistItem10()
    {
        int score = 0;
        if (centre.childCount == 0)
        {
            score += 5;
        }
        return score;
    }

    /// <summary>
    /// Adds a "Score: " prefix to totalCardsInWinPile, which only DelayedUpdateScoreText refreshes,
    /// and only in card-count mode.
    /// </summary>
    public void UpdateScoreText()
    {
        scoreText.text = "Score: " + totalCardsInWinPile.ToString();
    }

    private void DelayedUpdateScoreText()
    {
        // Points mode shows the accumulated total. Card mode ignores totalPoints and recounts the
        // take area: each stack adds its child count and each loose card adds one.
        if (isForPoints)
        {
            scoreText.text = totalPoints.ToString();
        }
        else
        {
            int cardCount = 0;
            foreach (Transform card in takeArea)
            {
                if (card.name.Contains("Stack"))
                {
                    for (int i = card.transform.childCount - 1; i >= 0; i--)
                    {
                        cardCount++;
                    }
                }
                else
                {
                    cardCount++;
                }
            }

            totalCardsInWinPile = cardCount;
            scoreText.text = cardCount.ToString();
        }
    }
}
