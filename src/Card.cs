/*
 * Asset data for one card: id, colour, operation, value, and front and back materials.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Card", menuName = "Card")]
public class Card : ScriptableObject
{
    public int cardID;
    public string color;
    public string operation;
    public float value;
    public Material frontImage;
    public Material backImage;
}
