// Host stand-in (Unity's part): the game's assets, made as prefabs with blank art - the cards
// from the deck's card list, the stack, the blank opponent card, the history row, the
// expanded-stack panel, the plus sign and the Resources popups.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Assets
{
    // One entry of src/Resources/cards.json
    public class CardEntry
    {
        public int id;
        public string name;
        public string colour;
        public string operation;
        public float value;
        public string topic;
    }

    public static readonly List<GameObject> cards = new List<GameObject>();
    public static readonly Dictionary<string, List<GameObject>> cardsByTopic = new Dictionary<string, List<GameObject>>();
    public static GameObject stack;
    public static GameObject blankCard;
    public static GameObject historyRow;
    public static GameObject expandedStackPanel;
    public static GameObject plusSign;

    public static void Make()
    {
        cards.Clear();
        cardsByTopic.Clear();
        Host.Build(() =>
        {
            string list = File.ReadAllText(Path.Combine(Host.resourcesFolder, "cards.json"));
            foreach (CardEntry entry in JsonConvert.DeserializeObject<List<CardEntry>>(list))
            {
                var card = new Card { cardID = entry.id, color = entry.colour, operation = entry.operation, value = entry.value };
                GameObject prefab = MakeCard(entry.name, card);
                cards.Add(prefab);
                if (!cardsByTopic.ContainsKey(entry.topic))
                {
                    cardsByTopic[entry.topic] = new List<GameObject>();
                }
                cardsByTopic[entry.topic].Add(prefab);
            }
            blankCard = MakeCard("Blank Card", new Card { color = "", operation = "" });

            stack = new GameObject("Stack");
            stack.tag = "Stack";
            stack.transform.position = new Vector3(0, 0.05f, 0);
            stack.AddComponent<Stack>();
            stack.AddComponent<ExpandStackController>();
            stack.AddComponent<BoxCollider>().size = new Vector3(1f, 0.3f, 1.4f);
            stack.AddComponent<Rigidbody>();
            stack.AddComponent<Animation>();

            historyRow = new GameObject("History Entry");
            HistoryEntry entryScript = historyRow.AddComponent<HistoryEntry>();
            foreach (string field in new[] { "playerName", "actions", "details" })
            {
                Scenes.Set(entryScript, field, Child(historyRow, field).AddComponent<TextMeshProUGUI>());
            }

            expandedStackPanel = new GameObject("Expanded Stacks Panel");
            expandedStackPanel.tag = "Expanded Stacks Panel";
            Child(expandedStackPanel, "Background");
            Child(expandedStackPanel, "Cards Holder");
            Child(expandedStackPanel, "Return Button").AddComponent<Button>();
            plusSign = new GameObject("Plus Sign");

            Host.resources["Popups/ConnectionLostPopup"] = Popup("ConnectionLostPopup", false);
            Host.resources["Popups/DeleteAccountPopup"] = Popup("DeleteAccountPopup", true);
            Host.resources["Popups/CancelSubscriptionPopup"] = Popup("CancelSubscriptionPopup", true);
            // Unity's Animator has no AddClip and takes its states from an animator controller; in
            // this stub the clip added under the trigger name "Hide" is what that trigger plays.
            GameObject error = Popup("GeneralErrorPopup", false);
            // the "Hide" trigger's state ends by calling DestroyPopup
            error.AddComponent<Animator>().AddClip(Clip("DestroyPopup"), "Hide");
            Scenes.Set(error.AddComponent<GeneralErrorAnimation>(), "popupMessage", error.GetComponentInChildren<TextMeshProUGUI>(true));
            Host.resources["Popups/GeneralErrorPopup"] = error;
        }, true);
    }

    // A card: its data, a collider, a body, an Animation whose deal clips end by calling
    // ParentCard, and the model (child 0), front, back and highlight children
    private static GameObject MakeCard(string name, Card card)
    {
        var prefab = new GameObject(name);
        prefab.transform.position = new Vector3(7.5f, 0.5f, 0);
        CardController controller = prefab.AddComponent<CardController>();
        controller.card = card;
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.05f, 1.2f);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<PlayCardVFX>();
        Animation animation = prefab.AddComponent<Animation>();
        foreach (string clip in new[] { "DrawCard", "DealToOpponent", "DealToCentre" })
        {
            animation.AddClip(Clip(clip == "DealToCentre" ? null : "ParentCard"), clip);
        }
        Animation model = Child(prefab, "Model").AddComponent<Animation>();
        foreach (string clip in new[] { "BottomFirst", "TopFirst", "PlayCard3", "BendRight" })
        {
            model.AddClip(Clip(null), clip);
        }
        controller.frontImage = Child(prefab, "Front");
        controller.frontImage.AddComponent<MeshRenderer>();
        controller.backImage = Child(prefab, "Back");
        controller.backImage.AddComponent<MeshRenderer>();
        controller.highlightEffect = Child(prefab, "Highlight");
        controller.highlightEffect.AddComponent<MeshRenderer>();
        controller.highlightEffect.AddComponent<HighlightCardEffect>();
        controller.highlightEffect.SetActive(false);
        return prefab;
    }

    private static AnimationClip Clip(string eventMethod)
    {
        // Unity's AnimationClip.length is read-only and follows from the clip's curves; this stub
        // sets it directly.
        var clip = new AnimationClip { length = 0.3f };
        if (eventMethod != null)
        {
            clip.AddEvent(new AnimationEvent { functionName = eventMethod });
        }
        return clip;
    }

    // A popup with its message, and a spinner and a hidden button when it waits for a reply
    private static GameObject Popup(string name, bool waitsForReply)
    {
        var popup = new GameObject(name);
        Child(popup, "Message").AddComponent<TextMeshProUGUI>();
        if (waitsForReply)
        {
            popup.AddComponent<DestroyPopup>();
            Child(popup, "Spinner");
            Child(popup, "Button").SetActive(false);
        }
        return popup;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
