/*
 * xUnit tests that drive the game through the same host as the console. Each test restarts the
 * engine with both scenes, most enter the game through the menu's level command, and all advance
 * fixed frames with Frame or Program.Execute. Layout rewrites the grid into a known pattern and
 * retraces power. Lit reads which tiles the game marks powered, while Joined works out on its own
 * which cells should be powered, so the two can be compared. Sounds captures console output to see
 * which clips played.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine and the game keep their state in statics, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Each property looks its object up on every use, because a scene load replaces every object.
    /// </summary>
    static GameController Game => Object.FindObjectOfType<GameController>();
    static Transform Grid => Object.FindObjectOfType<PlayArea>().transform;
    static string Log => Object.FindObjectOfType<ChatBox>().GetComponentInChildren<Text>().text;
    static bool InMenu => Object.FindObjectOfType<MainMenuController>() != null;

    /// <summary>Lit paths from the centre to O2 and Hull, which keep the ship alive.</summary>
    static readonly string[] LifeSupport = { "49 UD", "58 UD", "67 UD", "76 URL", "75 RL", "74 RD", "77 RL", "78 LD" };

    static Tile Cell(int index)
    {
        // Looks a tile up by its current child index, so after a swap the same index gives another
        // tile.
        return Grid.GetChild(index).GetComponent<Tile>();
    }

    static Ship.ShipSystem System(string name)
    {
        return Object.FindObjectOfType<Ship>().shipSystemMap[name];
    }

    static void StartGame(int level = 0)
    {
        // AudioListener.volume is static and survives Engine.Start, so a mute left by an earlier
        // test could otherwise silence this one.
        AudioListener.volume = 1;
        Engine.Start(Program.MenuScene, Program.GameScene);
        // Enters the game through the menu, as the console does; Execute's two frames leave the
        // game scene loaded.
        Program.Execute("level " + level);
    }

    static void Frame()
    {
        Engine.Frame(Program.Step);
    }

    /// <summary>Blanks every tile but the centre, then gives the named cells their open sides, as "41 RL".</summary>
    static void Layout(params string[] cells)
    {
        // Blanks every cell except the centre at 40, and resets rotation to 0 so the given sides
        // count exactly as written.
        for (int i = 0; i < 81; i++)
        {
            if (i != 40)
            {
                Cell(i).Connections = new bool[4];
                Cell(i).myRotation = 0;
            }
        }
        foreach (string[] cell in cells.Select(c => c.Split(' ')))
        {
            // "URDL" sets the side order up, right, down, left, so "76 URL" becomes { true, true,
            // false, true }.
            Cell(int.Parse(cell[0])).Connections = "URDL".Select(side => cell[1].Contains(side)).ToArray();
        }
        // Setting fields directly triggers nothing, so power is retraced by hand.
        Tile.RunPowerCheck();
    }

    static int[] Lit()
    {
        return Enumerable.Range(0, 81).Where(i => Cell(i).isPowered).ToArray();
    }

    /// <summary>The cells joined to the centre through sides open on both tiles, within the grid.</summary>
    static int[] Joined()
    {
        // A flood fill from the centre that repeats full passes until one pass adds no cell.
        bool[] joined = new bool[81];
        joined[40] = true;
        for (bool grew = true; grew;)
        {
            grew = false;
            for (int i = 0; i < 81; i++)
            {
                // -1 marks a neighbour off the grid. For example, cell 8 has none up or right, 17
                // below and 7 to its left.
                int[] neighbours = { i >= 9 ? i - 9 : -1, i % 9 != 8 ? i + 1 : -1, i <= 71 ? i + 9 : -1, i % 9 != 0 ? i - 1 : -1 };
                for (int d = 0; d < 4; d++)
                {
                    int n = neighbours[d];
                    // Both the side of i facing n and the side of n facing back to i must be open.
                    if (joined[i] && n >= 0 && !joined[n] && Cell(i).HasConnectionTowards(d) && Cell(n).HasConnectionTowards(d + 2))
                    {
                        joined[n] = grew = true;
                    }
                }
            }
        }
        return Enumerable.Range(0, 81).Where(i => joined[i]).ToArray();
    }

    static string Sounds(string command)
    {
        // Captures everything the command prints, such as the "(sound: …)" lines from
        // AudioSource.PlayClipAtPoint, then restores the console.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Program.Execute(command);
        Console.SetOut(console);
        return output.ToString();
    }

    [Fact]
    public void MenuLevelLoadsTheGameThatManyRaisesHarder()
    {
        StartGame(3);
        Assert.False(InMenu);
        Assert.Equal(13, Object.FindObjectOfType<PlayArea>().numTilesToSwapOnHit);
        Assert.Equal(13, Object.FindObjectOfType<PlayArea>().numTilesToRotate);
    }

    [Fact]
    public void InstructionsPageOnKeysThenHideAndRestartAtPageOne()
    {
        // Engine.Start on its own stays in the menu scene, where "help" works.
        Engine.Start(Program.MenuScene, Program.GameScene);
        Program.Execute("help");
        Transform pages = Object.FindObjectOfType<Instructions>().transform;
        Func<bool[]> shown = () => Enumerable.Range(0, 3).Select(i => pages.GetChild(i).gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { true, false, false }, shown());
        // Each "key" runs two frames, but the key is down only in the first, so one key turns one
        // page.
        Program.Execute("key");
        Assert.Equal(new[] { false, true, false }, shown());
        Program.Execute("key");
        Program.Execute("key");
        Assert.False(pages.gameObject.activeSelf);
        Program.Execute("help");
        Assert.Equal(new[] { true, false, false }, shown());
    }

    [Fact]
    public void GameStartsWithTheLitCentreAndTracesPower()
    {
        StartGame();
        Assert.Equal(81, Grid.childCount);
        Assert.True(Cell(40).isFixed && Cell(40).isPowerSource && Cell(40).isPowered);
        // Whatever the starting grid, the game's powered tiles must match the independent trace.
        Assert.Equal(Joined(), Lit());
    }

    [Fact]
    public void ClickTurnsATileAndRetracesButNotTheCentre()
    {
        StartGame();
        // Cell 41 is right of the centre. Open up and down, it faces away; one clockwise turn
        // opens it right and left and joins it to 40.
        Layout("41 UD");
        Assert.DoesNotContain(41, Lit());
        Program.Execute("click 41");
        Assert.Equal(1, Cell(41).myRotation);
        Assert.Equal(new[] { 40, 41 }, Lit());
        // The centre is fixed, so a click leaves its rotation at 0.
        Program.Execute("click 40");
        Assert.Equal(0, Cell(40).myRotation);
    }

    [Fact]
    public void DragSwapsAndRetracesDropsBackWhereNoTileAndNeverMovesTheCentre()
    {
        StartGame();
        // Cell 50 is below 41. Dragging its right-left tile onto 41 puts it beside the centre and
        // lights it.
        Layout("50 RL");
        Tile dragged = Cell(50);
        Tile other = Cell(41);
        Program.Execute("drag 50 41");
        Assert.Same(dragged, Cell(41));
        Assert.Same(other, Cell(50));
        Assert.Equal(new[] { 40, 41 }, Lit());

        // With no target, the tile goes back to its cell and no tile stays marked as dragged.
        Program.Execute("drag 41");
        Assert.Same(dragged, Cell(41));
        Assert.Equal(81, Grid.childCount);
        Assert.Null(Tile.tileBeingDragged);

        Tile centre = Cell(40);
        // Neither dragging the centre nor dropping onto it moves it.
        Program.Execute("drag 40 41");
        Program.Execute("drag 41 40");
        Assert.Same(centre, Cell(40));
        Assert.Same(dragged, Cell(41));
    }

    [Fact]
    public void SystemsChargeOnlyFromALitConnectorOpenTowardThem()
    {
        StartGame();
        // A column from the centre up to cell 4 reaches the Phasers connector. The row going left
        // ends at 36, which is open down rather than left, so 36 is lit but the Shields are not
        // fed and drain.
        Layout("31 UD", "22 UD", "13 UD", "4 UD", "39 RL", "38 RL", "37 RL", "36 RD");
        System("Shields").Value = 0.8f;
        // Over 20 frames, Phasers charge from 0 into 0.2–0.3 while Shields fall from 0.8 into
        // 0.65–0.75.
        Program.Execute("wait 1");
        Assert.InRange(System("Phasers").Value, 0.2f, 0.3f);
        Assert.True(Cell(36).isPowered);
        Assert.InRange(System("Shields").Value, 0.65f, 0.75f);
    }

    [Fact]
    public void FullPhasersFireOnceAndAKillPromotes()
    {
        StartGame();
        System("Phasers").Value = 1;
        // A full bank fires on the next frame, empties, and takes the enemy down to 80–90. The
        // frame after that must not fire again.
        Frame();
        Assert.Equal(0, System("Phasers").Value);
        Assert.InRange(Game.EnemyHP, 80, 90);
        Assert.Contains("FIRING!", Log);
        Frame();
        Assert.InRange(Game.EnemyHP, 80, 90);

        // With 5 hull points left, one more shot destroys the enemy, giving a kill, the next rank
        // and the promotion panel.
        Game.EnemyHP = 5;
        System("Phasers").Value = 1;
        Frame();
        Assert.Contains("Target destroyed!", Log);
        Assert.Equal("Kills: 1", Game.KillsText.text);
        Assert.Equal("Rank: Lieutenant", Game.RankText.text);
        Assert.True(Object.FindObjectOfType<Promotion>().GetComponent<CanvasGroup>().alpha > 0.9f);
        Assert.Equal(11, Object.FindObjectOfType<PlayArea>().numTilesToSwapOnHit);
        // The kill frame plus wait 2.9 comes just under 3 s after the kill, so the destroyed text
        // still shows; wait 0.2 then passes 3 s and brings a fresh enemy.
        Program.Execute("wait 2.9");
        Assert.StartsWith("Enemy Destroyed!", Game.EnemyHullText.text);
        Program.Execute("wait 0.2");
        Assert.Equal("Enemy Hull: 100%", Game.EnemyHullText.text);
    }

    [Fact]
    public void TorpedoWarnsUnderAQuarterThenHitsShakesAndScrambles()
    {
        StartGame();
        // Life support plus a lit row out to the Shields connector at 36, so the ship survives the
        // long wait.
        Layout(LifeSupport.Concat(new[] { "39 RL", "38 RL", "37 RL", "36 RL" }).ToArray());
        // About 620 frames pass with no warning. Within the next 20 exactly one warning appears,
        // and a further 20 add no second one.
        Program.Execute("wait 31");
        Assert.DoesNotContain("Incoming torpedo", Log);
        Program.Execute("wait 1");
        Assert.Single(Log.Split('\n'), l => l.StartsWith("Incoming torpedo"));
        Program.Execute("wait 1");
        Assert.Single(Log.Split('\n'), l => l.StartsWith("Incoming torpedo"));

        Transform[] order = Enumerable.Range(0, 81).Select(Grid.GetChild).ToArray();
        // Allows up to 200 frames, 10 s, for the torpedo to land.
        for (int i = 0; i < 200 && !Log.Contains("We've been hit!"); i++)
        {
            Frame();
        }
        Assert.InRange(System("Shields").Value, 0.6f, 0.8f);
        Assert.InRange(System("Hull").Value, 0.8f, 0.9f);
        // The frame after the hit shows the shake and a reordered grid whose power has been
        // retraced.
        Frame();
        Assert.NotEqual(Vector2.zero, Object.FindObjectOfType<Ship>().screenShakeTransform.anchoredPosition);
        Assert.NotEqual(order, Enumerable.Range(0, 81).Select(Grid.GetChild).ToArray());
        Assert.Equal(Joined(), Lit());
    }

    [Fact]
    public void EnginesAndLifeSupportWarnings()
    {
        StartGame();
        Layout(LifeSupport);
        // With life support powered, after about 204 frames the log asks for engines but has no
        // life-support warning.
        Program.Execute("wait 10.2");
        Assert.Contains("We need engines to evade torpedos!", Log);
        Assert.DoesNotContain("Life Support", Log);
        // An empty layout cuts all power. O2 at 0.45 draws a warning on the next frame, and a
        // fresh game at 0.2 draws the critical one.
        Layout();
        System("O2").Value = 0.45f;
        Frame();
        Assert.Contains("Life Support systems need power now!", Log);

        StartGame();
        Layout();
        System("O2").Value = 0.2f;
        Frame();
        Assert.Contains("...oxygen...levels...critical...", Log);
    }

    [Fact]
    public void LosingO2OrHullShowsItsPanelAndAKeyAfterADelayReturnsToTheMenu()
    {
        StartGame();
        Layout();
        System("O2").Value = 0;
        Frame();
        Assert.True(Game.isGameOver);
        Assert.True(Game.GameOverLifeSupport.alpha > 0);
        Assert.Equal(0, Game.GameOverHullBreach.alpha);
        // Straight after game over a key does nothing; after 1.5 s more the same key returns to
        // the menu.
        Program.Execute("key");
        Assert.False(InMenu);
        Program.Execute("wait 1.5");
        Program.Execute("key");
        Assert.True(InMenu);

        StartGame();
        Layout();
        System("Hull").Value = 0;
        Frame();
        Assert.True(Game.GameOverHullBreach.alpha > 0);
        Assert.Equal(0, Game.GameOverLifeSupport.alpha);
    }

    [Fact]
    public void PauseFreezesMuteSilencesAndExitQuits()
    {
        StartGame();
        Layout();
        Program.Execute("pause");
        Assert.True(Game.PauseOverlay.activeSelf);
        float o2 = System("O2").Value;
        string torpedo = Game.EnemyTorpedoText.text;
        // While paused, 20 frames change neither O2 nor the torpedo text. Once unpaused, with no
        // power reaching life support, O2 falls.
        Program.Execute("wait 1");
        Assert.Equal(o2, System("O2").Value);
        Assert.Equal(torpedo, Game.EnemyTorpedoText.text);
        Program.Execute("pause");
        Assert.False(Game.PauseOverlay.activeSelf);
        Program.Execute("wait 1");
        Assert.True(System("O2").Value < o2);

        Program.Execute("mute");
        // Muted, a click prints nothing at all; unmuted, the turn plays its Rotate clip.
        Assert.Equal("", Sounds("click 41"));
        Program.Execute("mute");
        Assert.Contains("(sound: Rotate)", Sounds("click 41"));
        Program.Execute("exit");
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void PowerTracingNeedsBothSidesStopsAtEdgesRotatesClockwiseAndEndsLoops()
    {
        StartGame();
        // Cells 31, 32, 41 and 40 form a closed square, which tracing must finish. 42, open up and
        // down, does not face 41. The row going left stops at 36, whose left side leads off the
        // grid rather than to 35, the end of the row above.
        Layout("31 DR", "32 DL", "41 URL", "42 UD", "39 RL", "38 RL", "37 RL", "36 RL", "35 RL");
        Assert.Equal(new[] { 31, 32, 36, 37, 38, 39, 40, 41 }, Lit());

        // A tile open up and right, turned once clockwise, opens right and down; turned three
        // times, it opens left and up and meets 41.
        Cell(42).Connections = new[] { true, true, false, false };
        Cell(42).myRotation = 1;
        Assert.Equal(new[] { false, true, true, false }, Enumerable.Range(0, 4).Select(Cell(42).HasConnectionTowards).ToArray());
        Cell(42).myRotation = 3;
        Tile.RunPowerCheck();
        Assert.Contains(42, Lit());
    }

    [Fact]
    public void ShieldsAbsorbAtMostHalfAndEnginesSlowTheCountdown()
    {
        StartGame();
        Ship ship = Object.FindObjectOfType<Ship>();
        System("Shields").Value = 1;
        System("Hull").Value = 1;
        // With Shields at 1, a 0.2 hit costs 0.2 Shields and 0.1 Hull; with Shields at 0.5, it
        // costs 0.1 Shields and 0.15 Hull.
        ship.TakeDamage(0.2f);
        Assert.Equal(0.8f, System("Shields").Value, 4);
        Assert.Equal(0.9f, System("Hull").Value, 4);
        System("Shields").Value = 0.5f;
        ship.TakeDamage(0.2f);
        Assert.Equal(0.4f, System("Shields").Value, 4);
        Assert.Equal(0.75f, System("Hull").Value, 4);

        // A lit row out to cell 44 feeds the Engines connector on the right.
        Layout("41 RL", "42 RL", "43 RL", "44 RL");
        System("Engines").Value = 1;
        // The third word of the torpedo text, without its trailing m.
        Func<int> distance = () => int.Parse(Game.EnemyTorpedoText.text.Split(' ')[2].TrimEnd('m'));
        int before = distance();
        // With full engines, 40 frames bring the torpedo 800 to 870 closer.
        Program.Execute("wait 2");
        Assert.InRange(before - distance(), 800, 870);
    }

    [Fact]
    public void RadioLogKeepsFourLinesAndPicksEachBranch()
    {
        StartGame();
        ChatBox chatBox = Object.FindObjectOfType<ChatBox>();
        Func<string> last = () => Log.Split('\n').Last();
        // Each branch may give either of two lines, so either one is accepted.
        chatBox.FirePhasersText(15, 100, 20);
        Assert.Contains(last(), new[] { "Direct hit! We've breached their hull!", "Direct hit to their port nacelle!" });
        chatBox.FirePhasersText(15, 100, 60);
        Assert.Contains(last(), new[] { "We've hit them. Shields are weakening.", "Hit, but their shields are still holding." });
        chatBox.TakeDamageText(0.1f, 0.8f, 0.3f, 0.2f);
        Assert.Equal("<color=red>Another hit like that and we're toast!</color>", last());
        chatBox.TakeDamageText(0.1f, 0.8f, 0.2f, 0.7f);
        Assert.Equal("Direct hit to our hull!", last());
        chatBox.TakeDamageText(0.2f, 0.6f, 0.01f, 0.9f);
        Assert.Equal("Our shields are holding...for now.", last());
        chatBox.TakeDamageText(0.2f, 0.6f, 0.1f, 0.9f);
        Assert.Equal("We've been hit! Damage reports coming in.", last());
        string[] lines = Log.Split('\n');
        // Only four lines remain after six messages.
        Assert.Equal(4, lines.Length);
        Assert.Equal("Direct hit to our hull!", lines[0]);
    }

    [Fact]
    public void GameOverPrefersO2AndRanksStopAtTheLast()
    {
        StartGame();
        // 26 kills, each from one shot at 1 hull point; the rank must stop at the last one.
        for (int i = 0; i < 26; i++)
        {
            Game.EnemyHP = 1;
            System("Phasers").Value = 1;
            Frame();
        }
        Assert.Equal("Rank: Fleet Admiral", Game.RankText.text);
        Assert.Equal("Kills: 26", Game.KillsText.text);

        Layout();
        System("O2").Value = 0;
        System("Hull").Value = 0;
        // O2 and Hull both fail in the same frame, and the life-support panel is the one shown.
        Frame();
        Assert.True(Game.GameOverLifeSupport.alpha > 0);
        Assert.Equal(0, Game.GameOverHullBreach.alpha);
    }
}
