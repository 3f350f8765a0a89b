/*
 * Runs the game as a console program. Main starts the engine with MenuScene and GameScene as build
 * indices 0 and 1, runs one frame and prints the screen. It then reads typed lines, calls Execute
 * for each and reprints, until input ends or the game quits. Execute turns a command into a call
 * on a controller of the loaded scene, a key press or hand-made pointer events on a grid tile, and
 * then runs frames of Step seconds. Screen draws the visible texts, a charge bar for each ship
 * system and the 9 by 9 tile grid with each system's initial at its connector. Named fills
 * colourNames while GameScene builds, and Screen later reads that table to name each system
 * label's colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: does the host's part. It builds the two scenes in code as the engine would load
/// them, runs frames of one fixed delta time, takes typed commands and prints the screen as text.
/// </summary>
public static class Program
{
    /// <summary>
    /// Seconds per frame, used by both the host and the tests. "wait S" runs S / Step frames, so
    /// wait 1 is 20 frames.
    /// </summary>
    public const float Step = 0.05f;
    const string Commands = "Commands: level N | help | key | click I | drag I [J] | pause | mute | exit | wait S";

    /// <summary>
    /// Holds the name given to each colour passed to Named. Color's default struct equality
    /// compares all four channels exactly, so only a colour built from the same values finds its
    /// name.
    /// </summary>
    static readonly Dictionary<Color, string> colourNames = new Dictionary<Color, string>();
    /// <summary>
    /// The menu's instructions panel, used by "help". GameScene clears it, so "help" does nothing
    /// once the game is loaded.
    /// </summary>
    static GameObject instructionsObject;

    static void Main()
    {
        // The grid glyphs are box-drawing characters, which need a Unicode console encoding.
        Console.OutputEncoding = Encoding.UTF8;
        Engine.Start(MenuScene, GameScene);
        // Runs one frame first, so behaviours have run Start and Update before the first screen is
        // printed.
        Engine.Frame(Step);
        Console.Write(Screen());
        Console.WriteLine(Commands);
        string line;
        // Stops at end of input, where ReadLine gives null, or once Application.Quit has set
        // HasQuit.
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            Execute(line);
            Console.Write(Screen());
        }
    }

    /// <summary>
    /// What the scenes' buttons, the keyboard and the pointer give, followed by its frames; a scene
    /// load asked for in the first frame takes effect in the second.
    /// </summary>
    public static void Execute(string command)
    {
        // Repeated spaces give no empty words. A blank line gives no words at all, so
        // FirstOrDefault is null and the default case prints the help.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Looked up before any frame runs. In the menu it is null, so pause, mute and exit do
        // nothing there, but the two frames still run.
        GameController game = Object.FindObjectOfType<GameController>();
        // A float so that wait can ask for a fractional count. For example, wait 0.12 gives about
        // 2.4, and the loop's i < frames then runs three frames.
        float frames = 2;
        switch (words.FirstOrDefault())
        {
            case "level":
                // The cast truncates, so level 2.7 becomes 2, and a missing number gives -1. In
                // the game scene there is no menu controller, so nothing happens.
                Object.FindObjectOfType<MainMenuController>()?.SetDifficulty((int)Number(words, 1));
                break;
            case "help":
                instructionsObject?.SetActive(true);
                break;
            case "key":
                // The key shows as Input.anyKeyDown only in the first of the two frames.
                Engine.PressKey();
                break;
            case "click":
                // A click carries an empty event. Cell gives null for a bad index or when a panel
                // blocks the pointer, and then nothing is sent.
                Cell(Number(words, 1))?.OnPointerClick(new PointerEventData());
                break;
            case "drag":
                // With no J the target is -1, so Drag sends no drop.
                Drag(Cell(Number(words, 1)), Number(words, 2));
                break;
            case "pause":
                game?.Pause();
                break;
            case "mute":
                game?.Mute();
                break;
            case "exit":
                game?.Exit();
                break;
            case "wait":
                // A missing or unparsed S gives -1 / Step, a negative count, so no frames run.
                frames = Number(words, 1) / Step;
                break;
            default:
                Console.WriteLine(Commands);
                // Unknown commands print the help and run no frames.
                return;
        }
        for (int i = 0; i < frames && !Engine.HasQuit; i++)
        {
            Engine.Frame(Step);
        }
    }

    static float Number(string[] words, int index)
    {
        // A missing word, or one that float.TryParse rejects, gives -1, which every caller treats
        // as absent.
        return words.Length > index && float.TryParse(words[index], out float n) ? n : -1;
    }

    /// <summary>The tile of a grid cell, or null where there is none or a panel blocks the pointer.</summary>
    static Tile Cell(float index)
    {
        PlayArea area = Object.FindObjectOfType<PlayArea>();
        // Any CanvasGroup that blocks raycasts and is not on a tile counts as an overlay catching
        // the pointer. Only active objects are found, and Panel leaves its groups non-blocking
        // until the game changes that.
        bool blocked = Object.FindObjectsOfType<CanvasGroup>().Any(g => g.blocksRaycasts && g.GetComponent<Tile>() == null);
        if (area == null || blocked || index < 0 || index >= area.transform.childCount)
        {
            return null;
        }
        // The grid's children are in cell order: cell i is row i / 9, column i % 9, with 40 at the
        // centre. The cast truncates, so click 3.9 means cell 3.
        return area.transform.GetChild((int)index).GetComponent<Tile>();
    }

    /// <summary>
    /// The event system's order; the drop goes to the tile in the target cell while the dragged one
    /// is out of the grid, and nothing more is sent once pointerDrag is null.
    /// </summary>
    static void Drag(Tile tile, float target)
    {
        if (tile == null)
        {
            return;
        }
        // pointerDrag starts as the tile, as the event system sets it, and a tile handler can
        // clear it.
        PointerEventData eventData = new PointerEventData { pointerDrag = tile.gameObject };
        tile.OnBeginDrag(eventData);
        tile.OnDrag(eventData);
        if (eventData.pointerDrag != null)
        {
            // A bad or blocked target gets no drop, but OnEndDrag still runs.
            Cell(target)?.OnDrop(eventData);
            tile.OnEndDrag(eventData);
        }
    }

    public static string Screen()
    {
        // A blank first line sets each screen apart from the output before it.
        StringBuilder screen = new StringBuilder("\n");
        Ship ship = Object.FindObjectOfType<Ship>();
        // Texts come in hierarchy order, parents before children. Any text under a CanvasGroup
        // with alpha 0 is left out.
        foreach (Text text in Object.FindObjectsOfType<Text>().Where(Visible))
        {
            // ship is null in the menu, so system is null for every text there.
            Ship.ShipSystem system = ship?.shipSystems.FirstOrDefault(s => s.LabelObject == text);
            if (system != null)
            {
                // ShipSystem stores a charge v as offsetMax.y = -300 * (1 - v), and this line
                // inverts that. For charge 0.25, y is -225, share is 0.25, 2 of 10 cells are
                // filled and 25% is shown. y must stay within -300..0 for the counts to fit 0..10.
                float share = 1 + system.BarGameObject.GetComponent<RectTransform>().offsetMax.y / 300;
                int filled = Mathf.FloorToInt(share * 10);
                // Prints the name left-aligned in 8 columns, then the percent right-aligned in 3,
                // then the name of the label's colour. That colour must be one registered by
                // Named.
                screen.AppendLine($"{text.text,-8} [{new string('#', filled)}{new string('.', 10 - filled)}] {Mathf.FloorToInt(share * 100),3}% {colourNames[text.color]}");
            }
            else if (!string.IsNullOrEmpty(text.text))
            {
                // Other texts print as they are. Empty ones, such as labels the game has not
                // filled yet, are skipped.
                screen.AppendLine(text.text);
            }
        }

        PlayArea area = Object.FindObjectOfType<PlayArea>();
        if (area != null)
        {
            // The grid inside a border that names each system where its connector leads off the grid.
            char[,] map = new char[11, 11];
            // Tiles fill rows and columns 1 to 9, leaving rows and columns 0 and 10 as the border;
            // for example, cell 40 goes to map[5, 5].
            for (int i = 0; i < area.transform.childCount; i++)
            {
                map[i / 9 + 1, i % 9 + 1] = Glyph(area.transform.GetChild(i).GetComponent<Tile>());
            }
            // Sides 0, 1, 2 and 3 step up, right, down and left from the connector cell. Phasers
            // at cell 4 with side 0 puts 'P' at map[0, 5], above the top row. Every system in
            // GameScene points off the grid, so no tile glyph is overwritten.
            foreach (Ship.ShipSystem s in ship.shipSystems)
            {
                map[s.ConnectorIndex / 9 + 1 + new[] { -1, 0, 1, 0 }[s.ConnectorDir], s.ConnectorIndex % 9 + 1 + new[] { 0, 1, 0, -1 }[s.ConnectorDir]] = s.Name[0];
            }
            // Four leading spaces: three for the row label and one for the border column.
            screen.AppendLine("    012345678");
            for (int r = 0; r < 11; r++)
            {
                // Each grid row is labelled with the index of its first cell, 0 to 72, and border
                // rows get blanks.
                screen.Append(r > 0 && r < 10 ? $"{(r - 1) * 9,2} " : "   ");
                for (int c = 0; c < 11; c++)
                {
                    // Unset entries are the null character and print as spaces.
                    screen.Append(map[r, c] == '\0' ? ' ' : map[r, c]);
                }
                screen.AppendLine();
            }
            if (!ship.screenShakeTransform.anchoredPosition.Equals(Vector2.zero))
            {
                screen.AppendLine("Screen shake: " + ship.screenShakeTransform.anchoredPosition);
            }
        }
        return screen.ToString();
    }

    static bool Visible(Component component)
    {
        // Walks from the component up to the root. A node with no CanvasGroup gives null, which is
        // not equal to 0, so only a group with alpha exactly 0 hides the text.
        for (Transform t = component.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<CanvasGroup>()?.alpha == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>One character for a tile's open sides; heavy lines where its graphics show it lit.</summary>
    static char Glyph(Tile tile)
    {
        if (tile == null)
        {
            return '?';
        }
        // Side d sets bit 1 << d, with 0 up, 1 right, 2 down and 3 left. Up and down give 5, the
        // glyph │; right and left give 10, the glyph ─.
        int sides = Enumerable.Range(0, 4).Sum(d => tile.HasConnectionTowards(d) ? 1 << d : 0);
        // Child 0 is the Graphics image that TilePrefab adds, and the tile counts as lit when that
        // image has exactly the online colour.
        bool lit = tile.transform.GetChild(0).GetComponent<Image>().color.Equals(tile.SystemOnlineColor);
        return (lit ? "·╹╺┗╻┃┏┣╸┛━┻┓┫┳╋" : "·╵╶└╷│┌├╴┘─┴┐┤┬┼")[sides];
    }

    /// <summary>
    /// Build index 0. The three pages are the panel's children in order, and the panel stays hidden
    /// until "help".
    /// </summary>
    public static void MenuScene()
    {
        Add<Camera>("Main Camera", null);
        Add<MainMenuController>("Main Menu", null);
        instructionsObject = Add<Instructions>("Instructions", null).gameObject;
        Label("Page 1", instructionsObject.transform, "Route power from the fixed centre tile to the ship's systems. Click a tile to turn it; drag a tile onto another to swap them. (any key)");
        Label("Page 2", instructionsObject.transform, "Powered systems charge. Phasers fire by themselves when full, Shields soak up hits, Engines slow the enemy's torpedoes. Lose O2 or Hull and the ship is lost. (any key)");
        Label("Page 3", instructionsObject.transform, "Every torpedo hit scrambles the grid. Every kill raises your rank and the difficulty. (any key)");
        // Hidden only after its pages are added. Objects built while loading are enabled once the
        // scene is complete.
        instructionsObject.SetActive(false);
    }

    public static void GameScene()
    {
        instructionsObject = null;
        Add<Camera>("Main Camera", null);
        RectTransform screen = Add<RectTransform>("Screen", null);

        // Templates live under an inactive parent, so Frame never starts or updates them and
        // FindObjectOfType never returns them, since both walk only the active tree.
        Transform prefabs = Add<RectTransform>("Prefabs", screen).transform;
        prefabs.gameObject.SetActive(false);
        Color lit = new Color(1, 0.9f, 0.2f);
        Color unlit = new Color(0.2f, 0.3f, 0.5f);
        AudioClip rotate = new AudioClip { name = "Rotate" };
        AudioClip swap = new AudioClip { name = "Swap" };
        // Builds a tile template. Connections are given as up, right, down, left, the order that
        // Glyph's bits and the tests' "URDL" use, and all templates share the colours and clips
        // above.
        GameObject TilePrefab(string name, params bool[] connections)
        {
            // Add<RectTransform> swaps the object's Transform for a RectTransform before the Tile
            // is added.
            Tile tile = Add<RectTransform>(name, prefabs).gameObject.AddComponent<Tile>();
            tile.gameObject.AddComponent<Image>();
            tile.gameObject.AddComponent<CanvasGroup>();
            tile.Connections = connections;
            tile.SystemOnlineColor = lit;
            tile.SystemOfflineColor = unlit;
            tile.SoundRotate = rotate;
            tile.SoundSwap = swap;
            // The only child, so it is the child 0 that Glyph reads.
            Add<Image>("Graphics", tile.transform);
            return tile.gameObject;
        }

        PlayArea area = Add<PlayArea>("PlayArea", screen);
        area.tilePrefabs = new[]
        {
            TilePrefab("Straight", true, false, true, false),
            TilePrefab("Corner", true, true, false, false),
            TilePrefab("Three Way", true, true, true, false),
            TilePrefab("Four Way", true, true, true, true),
            TilePrefab("Blank", false, false, false, false),
        };
        // Open on all four sides, fixed, and the power source; the tests expect it at cell 40.
        area.centerTilePrefab = TilePrefab("Center", true, true, true, true);
        area.centerTilePrefab.GetComponent<Tile>().isFixed = true;
        area.centerTilePrefab.GetComponent<Tile>().isPowerSource = true;

        Ship ship = Add<Ship>("Ship", screen);
        ship.PlayArea = area.gameObject;
        ship.screenShakeTransform = screen;
        // Each colour goes through Named so that Screen can print its name.
        ship.SystemOfflineColor = Named("grey", 0.5f, 0.5f, 0.5f);
        ship.SystemOfflineAltColor = Named("dark grey", 0.3f, 0.3f, 0.3f);
        ship.SystemAlarmColor = Named("red", 1, 0, 0);
        ship.SystemOnlineColor = Named("green", 0, 1, 0);
        ship.SystemOnlineTextColor = Named("light green", 0.6f, 1, 0.6f);
        ship.SystemOfflineTextColor = Named("light grey", 0.8f, 0.8f, 0.8f);
        ship.SoundPowerUp = new AudioClip { name = "Power Up" };
        // Each system has a starting charge and a connector: a grid cell and the side, 0 up to 3
        // left, where it leaves the grid. O2 at cell 74 and Hull at cell 78 both leave downward.
        ship.shipSystems = new[]
        {
            ShipSystem(ship, "Phasers", 0, 4, 0),
            ShipSystem(ship, "Shields", 1, 36, 3),
            ShipSystem(ship, "Engines", 0, 44, 1),
            ShipSystem(ship, "O2", 1, 74, 2),
            ShipSystem(ship, "Hull", 1, 78, 2),
        };

        ChatBox chatBox = Add<ChatBox>("ChatBox", screen);
        // The log is a child of the ChatBox, and the tests read it there with
        // GetComponentInChildren.
        Add<Text>("Log", chatBox.transform);

        GameController game = Add<GameController>("GameController", screen);
        // Game labels start empty, and Screen skips them until the game gives them text.
        game.EnemyHullText = Label("Enemy Hull", game.transform, "");
        game.EnemyTorpedoText = Label("Enemy Torpedo", game.transform, "");
        game.RankText = Label("Rank", game.transform, "");
        game.KillsText = Label("Kills", game.transform, "");
        game.PauseOverlay = Label("Pause Overlay", game.transform, "PAUSED").gameObject;
        game.PauseOverlay.SetActive(false);
        game.GameOverLifeSupport = Panel("Game Over Life Support", game.transform);
        Label("Message", game.GameOverLifeSupport.transform, "LIFE SUPPORT FAILURE: the crew is lost.");
        game.GameOverHullBreach = Panel("Game Over Hull Breach", game.transform);
        Label("Message", game.GameOverHullBreach.transform, "HULL BREACH: the ship is lost.");
        game.GameOverScore = Panel("Game Over Score", game.transform);
        game.RankText2 = Label("Final Rank", game.GameOverScore.transform, "");
        game.KillsText2 = Label("Final Kills", game.GameOverScore.transform, "");
        game.SoundFire = new AudioClip { name = "Phasers Fire" };
        game.SoundEnemyFire = new AudioClip { name = "Torpedo Hit" };

        CanvasGroup promotion = Panel("Promotion", screen);
        promotion.gameObject.AddComponent<Promotion>();
        Label("Message", promotion.transform, "PROMOTED!");
    }

    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        // The new object starts as a root. SetParent then moves it under parent, or, when parent
        // is null, leaves it last among the roots.
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject.AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text)
    {
        Text label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>A hidden panel that lets the pointer through until the game shows it.</summary>
    static CanvasGroup Panel(string name, Transform parent)
    {
        CanvasGroup panel = Add<CanvasGroup>(name, parent);
        // Alpha 0 makes Visible hide the panel's texts from Screen. Not blocking raycasts keeps
        // Cell from treating the panel as an overlay.
        panel.alpha = 0;
        panel.blocksRaycasts = false;
        return panel;
    }

    static Color Named(string name, float r, float g, float b)
    {
        Color colour = new Color(r, g, b);
        // A later colour with equal channels replaces the earlier name.
        colourNames[colour] = name;
        return colour;
    }

    static Ship.ShipSystem ShipSystem(Ship ship, string name, float value, int connectorIndex, int connectorDir)
    {
        Transform parent = Add<RectTransform>(name, ship.transform).transform;
        RectTransform bar = Add<RectTransform>("Bar", parent);
        // Charge 1 gives offset 0 and charge 0 gives -300, and Screen reads the charge back from
        // this offset.
        bar.offsetMax = new Vector2(0, -300 * (1 - value));
        return new Ship.ShipSystem
        {
            Name = name,
            Value = value,
            ConnectorIndex = connectorIndex,
            ConnectorDir = connectorDir,
            BarGameObject = bar.gameObject,
            TargetObject = Add<Image>("Target", parent).gameObject,
            LabelObject = Label("Label", parent, name),
        };
    }
}
