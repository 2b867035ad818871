/*
 * Component with a single private GameObject field and no methods.
 */
using UnityEngine;

public class UndoManager : MonoBehaviour
{
    private GameObject stackPrefab;
}
