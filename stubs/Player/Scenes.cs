// Host stand-in (Unity's part): builds the scenes Login, MainMenu, Solitaire, Multiplayer and
// Guest as their scene files would - each behaviour on its object under the name the code looks
// up, the serialized references set, and a plain table seen from above by the camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    private static readonly Assembly game = typeof(GameManager).Assembly;

    // UI objects that a scene shows from the start; other blank objects start hidden
    private static readonly HashSet<string> shownObjects = new HashSet<string>
    {
        "openSubscriptionPanelButton", "hamburgerMenuPanel", "checklistPanel", "checklistHeader", "deckObject", "resultSpinner"
    };

    // Fields the code fills while playing (the dragged card, the stacks that meet); a scene leaves
    // them empty
    private static readonly HashSet<string> playFields = new HashSet<string> { "selectedCard", "selectedStack", "otherStack" };

    public static void Build(string scene)
    {
        var made = new List<GameObject>();
        GameObject camera = Make("Main Camera", made);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 10, 0);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        camera.AddComponent<Camera>();
        Make("Canvas", made).AddComponent<Canvas>();
        GameObject transitions = Make("Camera Transitions", made);
        transitions.AddComponent<CameraTransitionManager>().transitionAnimator = transitions.AddComponent<Animator>();

        switch (scene)
        {
            case "Login":
                Make("Firebase Manager", made).AddComponent<FirebaseManager>();
                Make("Subscription Controller", made).AddComponent<SubscriptionController>();
                Make("Registration UI", made).AddComponent<RegistrationUI>();
                Make("Deep Link Manager", made).AddComponent<DeepLinkManager>();
                Menus(made);
                break;
            case "MainMenu":
                GameObject menu = Make("Main Menu Manager", made);
                MainMenuManager menuScript = menu.AddComponent<MainMenuManager>();
                Fill(menuScript, made);
                foreach (Toggle toggle in (Toggle[])Get(menuScript, "scoringToggles"))
                {
                    toggle.group = (ToggleGroup)Get(menuScript, "victoryConditionsToggleGroup");
                }
                ((GameObject)Get(menuScript, "hamburgerMenuPanel")).AddComponent<Animator>();
                Menus(made);
                break;
            case "Solitaire":
            case "Multiplayer":
                Table(scene, made);
                Menus(made);
                break;
            case "Guest":
                Menus(made);
                break;
            default:
                Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
                return;
        }
        foreach (GameObject go in made.ToArray())
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c.GetType().Assembly == game)
                {
                    Fill(c, made);
                }
            }
        }
    }

    // The menus every scene has: sound, exit prompt, version and links
    private static void Menus(List<GameObject> made)
    {
        Make("Sound Manager", made).AddComponent<SoundManager>();
        GameObject sound = made[made.Count - 1];
        Set(sound.GetComponent<SoundManager>(), "audioSource", sound.AddComponent<AudioSource>());
        // Unity makes sprites with Sprite.Create and has no public Sprite constructor; this stub
        // builds named blank sprites directly.
        Set(sound.GetComponent<SoundManager>(), "state", new[] { new Sprite { name = "sound on" }, new Sprite { name = "sound off" } });
        Make("Close Application", made).AddComponent<CloseApplication>();
        Make("Version Display", made).AddComponent<VersionDisplay>();
        // the environment marker: its own text, the object removed when no environment matches
        GameObject indicator = Make("Environment Indicator", made);
        Set(indicator.AddComponent<VersionDisplay>(), "environmentalIndicator", true);
        Set(indicator.GetComponent<VersionDisplay>(), "versionNumber", indicator.AddComponent<TextMeshProUGUI>());
        Make("URL Opener", made).AddComponent<URLOpener>();
    }

    // The card table: managers, the centre, the take area, the hands and the win stacks
    private static void Table(string scene, List<GameObject> made)
    {
        bool multiplayer = scene == "Multiplayer";
        // the camera's height follows the aspect ratio; a background fills the view; an object
        // keeps to the screen's right edge
        made[0].AddComponent<CameraAspectRatioScale>();
        GameObject background = Make("Background", made, new Vector3(0, -1, 0));
        background.transform.rotation = Quaternion.Euler(90, 0, 0);
        // Unity's Sprite.bounds is read-only and worked out from the sprite's rect and pixels per
        // unit; here it is set directly to a 19.2 by 10.8 area.
        background.AddComponent<SpriteRenderer>().sprite = new Sprite { bounds = new Bounds(Vector3.zero, new Vector3(19.2f, 10.8f, 0)) };
        background.AddComponent<ScaleToFitScreen>();
        AnchorTest anchor = Make("Anchor", made).AddComponent<AnchorTest>();
        anchor.side = AnchorTest.Side.Right;
        anchor.relativeOffset = new Vector3(-0.05f, 0, 0);
        anchor.uiCamera = made[0].GetComponent<Camera>();
        GameObject centre = Make("Centre", made, new Vector3(-2, 0, 0));
        centre.tag = "Centre";
        centre.layer = LayerMask.NameToLayer("Environment");
        BoxCollider centreArea = centre.AddComponent<BoxCollider>();
        centreArea.center = new Vector3(0, 0, 0.75f);
        centreArea.size = new Vector3(10, 0.1f, 6.5f);
        centre.AddComponent<CentreCards>();

        GameObject takeArea = Make("Take Stack", made, new Vector3(6, 0, -1));
        takeArea.tag = "Take Area";
        takeArea.layer = centre.layer;
        BoxCollider takeSpace = takeArea.AddComponent<BoxCollider>();
        takeSpace.center = new Vector3(0, 0, 0.5f);
        takeSpace.size = new Vector3(4, 0.1f, 6);
        takeArea.AddComponent<TakeArea>();

        GameObject playerHand = Make("Player Hand", made, new Vector3(0, 0.5f, -4));
        playerHand.AddComponent<PlayerHand>();
        GameObject winStack = Make("Win Stack", made, new Vector3(0, 0, -4.9f));
        winStack.AddComponent<WinStack>();
        GameObject opponentHand = null;
        GameObject opponentWinStack = null;
        if (multiplayer)
        {
            opponentHand = Make("Opponent Hand", made, new Vector3(0, 0.5f, 4.6f));
            opponentHand.AddComponent<PlayerHand>();
            opponentWinStack = Make("Opponent Win Stack", made, new Vector3(0, 0, 4.9f));
            opponentWinStack.AddComponent<WinStack>();
        }
        Make("ContactFX", made).AddComponent<ParticleSystem>();
        GameObject deck = Make("Deck", made, new Vector3(7.5f, 0, 0));
        GameObject options = Make("Options Menu", made);
        options.AddComponent<Animator>();
        Set(options.AddComponent<OptionsMenuManager>(), "animator", options.GetComponent<Animator>());
        options.SetActive(false);

        GameManager gameManager = Make("Game Manager", made).AddComponent<GameManager>();
        gameManager.playerHand = playerHand.transform;
        gameManager.opponentHand = opponentHand?.transform;
        gameManager.opponentWinStack = opponentWinStack?.transform;
        gameManager.centre = centre.transform;
        gameManager.takeArea = takeArea.transform;
        gameManager.stackPrefab = Assets.stack;
        gameManager.cardPrefab = Assets.cards[0];
        gameManager.deckObject = deck;
        Set(gameManager, "optionsMenuPanel", options);

        ActionManager actionManager = Make("Action Manager", made).AddComponent<ActionManager>();
        actionManager.centre = centre;
        actionManager.playerHand = playerHand;
        actionManager.winStack = winStack;
        actionManager.takeArea = takeArea;
        actionManager.stackPrefab = Assets.stack;

        // One popup warning with its message and buttons, shared by both managers
        GameObject popup = (GameObject)Blank(typeof(GameObject), "popupWarning", made);
        foreach (string field in new[] { "popupWarning", "popupMessage", "popupWarningHideButton", "popupWarningReturnButton" })
        {
            object part = popup;
            if (field != "popupWarning")
            {
                part = Blank(field == "popupMessage" ? typeof(TMP_Text) : typeof(GameObject), field, made);
                ((part as Component)?.gameObject ?? (GameObject)part).transform.SetParent(popup.transform);
            }
            Set(gameManager, field, part);
            Set(actionManager, field, part);
        }

        Set(Make("DragDrop Manager", made).AddComponent<DragDropManager>(), "playerHand", playerHand.transform);

        PlayerManager playerManager = Make("Player Manager", made).AddComponent<PlayerManager>();
        playerManager.stackPrefab = Assets.stack;
        playerManager.blankCardPrefab = Assets.blankCard;
        playerManager.centre = centre;
        playerManager.deck = new List<GameObject>(Assets.cards);
        playerManager.playerHand = playerHand.transform;
        playerManager.optionsMenuPanel = options;

        DeckManager deckManager = Make("Deck Manager", made).AddComponent<DeckManager>();
        deckManager.playerHand = playerHand;
        deckManager.opponentHand = opponentHand;
        deckManager.centre = centre;
        deckManager.stackPrefab = Assets.stack;
        deckManager.deckPosition = deck.transform;
        deckManager.numberCards = Topic("number");
        deckManager.subtractionCards = Topic("subtraction");
        deckManager.mulDivCards = Topic("mulDiv");
        deckManager.simpleFractionCards = Topic("simpleFraction");
        deckManager.complexFractionCards = Topic("complexFraction");
        deckManager.indicesCards = Topic("indices");

        ScoreManager scoreManager = Make("Score Manager", made).AddComponent<ScoreManager>();
        scoreManager.takeArea = takeArea.transform;
        scoreManager.centre = centre.transform;
        scoreManager.winPile = winStack.transform;

        Make("State Manager", made).AddComponent<StateManager>();
        GameObject history = Make("History Manager", made);
        GameObject content = Make("History Content", made);
        Make("History Header", made).transform.SetParent(content.transform);
        HistoryManager historyManager = history.AddComponent<HistoryManager>();
        Set(historyManager, "entryPrefab", Assets.historyRow);
        Set(historyManager, "historyContent", content.transform);
        Set(historyManager, "hexColors", new[] { "#2F6FD6", "#3FA34D", "#F28C28", "#D93636" });

        Set(Assets.stack.GetComponent<ExpandStackController>(), "detailsPanelPrefab", Assets.expandedStackPanel);
        Set(Assets.stack.GetComponent<ExpandStackController>(), "plusSignPrefab", Assets.plusSign);
    }

    private static List<GameObject> Topic(string topic)
    {
        return Assets.cardsByTopic.TryGetValue(topic, out List<GameObject> cards) ? new List<GameObject>(cards) : new List<GameObject>();
    }

    private static GameObject Make(string name, List<GameObject> made, Vector3 position = default(Vector3))
    {
        var go = new GameObject(name);
        go.transform.position = position;
        made.Add(go);
        return go;
    }

    // The generic pass: each serialized reference still empty points at the scene's behaviour of
    // that type, or at a blank UI object named after the field
    private static void Fill(Component component, List<GameObject> made)
    {
        for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField))) || playFields.Contains(field.Name))
                {
                    continue;
                }
                Type type = field.FieldType;
                object value = field.GetValue(component);
                if (type.IsArray && IsUI(type.GetElementType()))
                {
                    var items = (Array)value ?? Array.CreateInstance(type.GetElementType(), 1);
                    for (int i = 0; i < items.Length; i++)
                    {
                        items.SetValue(items.GetValue(i) ?? Blank(type.GetElementType(), field.Name + " " + i, made), i);
                    }
                    field.SetValue(component, items);
                }
                else if (value == null && type.Assembly == game && typeof(Component).IsAssignableFrom(type))
                {
                    field.SetValue(component, FindInScene(type));
                }
                else if (value == null)
                {
                    object blank = Blank(type, field.Name, made);
                    if (blank != null)
                    {
                        field.SetValue(component, blank);
                    }
                }
            }
        }
    }

    private static bool IsUI(Type type)
    {
        return type == typeof(GameObject) || type == typeof(Animator) || type == typeof(AudioSource) || type == typeof(Canvas)
            || (typeof(Behaviour).IsAssignableFrom(type) && (type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro"));
    }

    private static object Blank(Type type, string name, List<GameObject> made)
    {
        if (!IsUI(type))
        {
            return null;
        }
        GameObject go = Make(name, made);
        go.transform.SetParent(made[1].transform);
        if (type == typeof(GameObject))
        {
            if (name.Contains("Button"))
            {
                go.AddComponent<Button>();
            }
            go.SetActive(shownObjects.Contains(name));
            return go;
        }
        Component blank = go.AddComponent(type == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : type);
        if (type == typeof(Button))
        {
            go.AddComponent<Image>();
        }
        return blank;
    }

    private static Component FindInScene(Type type)
    {
        foreach (GameObject go in Host.SceneObjects())
        {
            Component found = go.GetComponent(type);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }
}
