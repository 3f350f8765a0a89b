/*
 * Runs the combat loop each frame against one enemy at a time. The enemy's hull drops whenever the
 * ship's phaser system fills. Its torpedo timer, slowed by the engine system, damages the ship and
 * scrambles the tile grid when it runs out. System values are read and written through
 * Ship.shipSystemMap and messages go to ChatBox. After a kill it waits three seconds, spawns a new
 * enemy and raises difficulty, which also increases how many tiles PlayArea disturbs per hit.
 * Update stops while paused and at game over, where the end panels fade in and a key press reloads
 * the first scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MainMenuController writes this before loading the game scene and Start reads it, so the menu
/// choice carries across the scene change.
/// </summary>
public static class Difficulty
{
    public static int Level;
}

public class GameController : MonoBehaviour
{
    Promotion promotionAlert;
    Ship ship;
    ChatBox chatBox;

    float EnemyHPMax = 100f;
    public float EnemyHP = 100f;
    /// <summary>
    /// Seconds left until the next torpedo; how fast it counts down depends on the engines, see
    /// CheckEnemyFire.
    /// </summary>
    float EnemyFireCooldown;
    private bool incomingWarningGiven;
    /// <summary>
    /// This is positive only during the pause after a kill; reaching zero spawns the next enemy.
    /// </summary>
    float nextEnemyTimer;

    string[] ranks = new string[] {
        "Ensign",
        "Lieutenant",
        "Lt Cmdr",
        "Cmdr",
        "Captain",
        "Admiral",
        "Admiral II",
        "Admiral III",
        "Admiral IV",
        "Admiral V",
        "Admiral VI",
        "Admiral VII",
        "Admiral VIII",
        "Admiral IX",
        "Admiral X",
        "Admiral XI",
        "Admiral XII",
        "Admiral XIII",
        "Admiral XIV",
        "Admiral XV",
        "Admiral XVI",
        "Admiral XVII",
        "Admiral XVIII",
        "Admiral XIX",
        "Fleet Admiral",
    };

    // UI Stuff
    public Text EnemyHullText;
    public Text EnemyTorpedoText;
    public Text RankText;
    public Text KillsText;
    public Text RankText2;
    public Text KillsText2;


    // Score
    private int rank;
    private int kills;

    // Game Over
    public bool isGameOver;
    
    // Difficulty
    float EnemyFireInterval = 18f;
    float EnemyDamage = .3f;

    // Audio
    public AudioClip SoundEnemyFire;
    public AudioClip SoundFire;

    public bool Paused;
    public GameObject PauseOverlay;

    public CanvasGroup GameOverLifeSupport;
    public CanvasGroup GameOverHullBreach;
    public CanvasGroup GameOverScore;

    float gameOverDelay;
    float engineChatterCooldown;
    float lsChatterCooldown;
    // Start is called before the first frame update
    void Start()
    {
        Application.runInBackground = true;

        chatBox = FindObjectOfType<ChatBox>();
        ship = FindObjectOfType<Ship>();

        // Applies the chosen level as that many RaiseDifficulty steps, so a PlayArea must already
        // exist in the scene.
        SetDifficulty(Difficulty.Level);

        NewEnemy();
        // NewEnemy has just set the cooldown to one interval. Doubling it afterwards gives a
        // longer wait before the first torpedo; doing it before NewEnemy would be overwritten.
        EnemyFireCooldown = EnemyFireInterval * 2f;

        promotionAlert = FindObjectOfType<Promotion>();
    }

    public void Pause()
    {
        Paused = !Paused;

        PauseOverlay.SetActive(Paused);
    }

    public void Mute()
    {
        AudioListener.volume = AudioListener.volume > 0 ? 0 : 1;
    }

    public void Exit()
    {
        Application.Quit();
    }

    // Update is called once per frame
    void Update()
    {
        if (Paused)
        {
            return;
        }

        // This is checked before everything else, so nothing else runs on a frame where the ship
        // is lost.
        CheckGameOver();
        if (isGameOver)
        {
            return;
        }

        if (nextEnemyTimer > 0)
        {
            nextEnemyTimer -= Time.deltaTime;
            if (nextEnemyTimer <= 0)
            {
                NewEnemy();
            }
        }

        CheckFire();
        CheckEnemyFire();

        CheckEngineStatus();
        CheckLifeSupportStatus();

        UpdateEnemyStats();
        UpdateRankAndKills();
    }

    private void CheckGameOver()
    {
        // Life support is checked first, so if oxygen and hull both reach zero the life-support
        // ending is shown.
        if (ship.shipSystemMap["O2"].Value <= 0)
        {
            isGameOver = true;
            GameOverLifeSupport.blocksRaycasts = true;
            // Adding deltaTime each frame fades the panel in over about one second.
            GameOverLifeSupport.alpha = Mathf.Clamp01(GameOverLifeSupport.alpha + Time.deltaTime);
        } else if (ship.shipSystemMap["Hull"].Value <= 0)
        {
            isGameOver = true;
            GameOverHullBreach.blocksRaycasts = true;
            GameOverHullBreach.alpha = Mathf.Clamp01(GameOverHullBreach.alpha + Time.deltaTime);
        }

        if (isGameOver)
        {
            gameOverDelay += Time.deltaTime;

            // The score panel starts fading after one second, and a key press reloads scene 0 only
            // after 1.5 seconds.
            if (gameOverDelay > 1 )
            {
                GameOverScore.alpha = Mathf.Clamp01(GameOverScore.alpha + Time.deltaTime);
            }
            if (gameOverDelay > 1.5f && Input.anyKeyDown)
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            }
        }
    }

    private void UpdateEnemyStats()
    {
        if (EnemyHP > 0)
        {
            EnemyHullText.text = "Enemy Hull: " + Mathf.FloorToInt(EnemyHP / EnemyHPMax * 100) + "%";
            // Shows the cooldown as a distance: the fraction of the interval left times 10000, so
            // 9 of 18 seconds shows 5000m.
            EnemyTorpedoText.text = string.Format("Incoming Torpedo: {0}m",
                Mathf.CeilToInt(EnemyFireCooldown / EnemyFireInterval * 10000));
        } else
        {
            EnemyHullText.text = "Enemy Destroyed! Searching for next target...";
            EnemyTorpedoText.text = string.Empty;
        }
    }

    private void CheckFire()
    {
        if (EnemyHP > 0)
        {
            // Fires once the phaser system is essentially full, then empties it. Each shot does 10
            // to 20 damage against 100 max hull, so an enemy takes five to ten shots.
            if (ship.shipSystemMap["Phasers"].Value > .99f)
            {
                chatBox.AddText("Phasers are fully charged. FIRING!");
                ship.shipSystemMap["Phasers"].Value = 0;
                float damage = Random.Range(10f, 20f);
                EnemyHP -= damage;

                chatBox.FirePhasersText(damage, EnemyHPMax, EnemyHP);

                AudioSource.PlayClipAtPoint(SoundFire, Camera.main.transform.position, 1f);
                    
                if (EnemyHP <= 0)
                {
                    EnemyDied();
                }
            }
        }
    }

    private void CheckEnemyFire()
    {
        if (EnemyHP <= 0)
        {
            return;
        }

        // Engine value 0 counts down at full speed and 1 at three-quarter speed. With an 18-second
        // interval and full engines, a torpedo arrives after 24 seconds.
        EnemyFireCooldown -= Time.deltaTime * Mathf.Lerp(1f, .75f, ship.shipSystemMap["Engines"].Value);
        if (EnemyFireCooldown <= 0)
        {
            ResetEnemyCooldown();

            // Damage varies by 25% either way around EnemyDamage, giving 0.225 to 0.375 for 0.3.
            float damage = Random.Range(EnemyDamage * .75f, EnemyDamage * 1.25f);
            ship.TakeDamage(damage);

            FindObjectOfType<PlayArea>().GetHit();

            AudioSource.PlayClipAtPoint(SoundEnemyFire, Camera.main.transform.position, 1f);
        } else if (EnemyFireCooldown < EnemyFireInterval / 4f && !incomingWarningGiven) {
            chatBox.AddText("Incoming torpedo!  Brace for impact!");
            incomingWarningGiven = true;
        }
    }

    private void EnemyDied()
    {
        // While this runs down, EnemyHP stays at or below zero, which stops both sides firing and
        // switches the enemy panel text.
        nextEnemyTimer = 3f;

        kills++;
        // Rank and kills each rise by one per kill; rank is used as an index into ranks by
        // UpdateRankAndKills.
        rank++;
        chatBox.EnemyKilledText();

        promotionAlert.ShowPromotion();

        RaiseDifficulty();
    }

    public void SetDifficulty(int diff)
    {
        for (int i = 0; i < diff; i++)
        {
            RaiseDifficulty();
        }
    }

    private void RaiseDifficulty()
    {
        // Each step shortens the torpedo interval by 4%, so three steps take 18 seconds to about
        // 15.9.
        EnemyFireInterval *= .96f;
        FindObjectOfType<PlayArea>().numTilesToSwapOnHit += 1;
        FindObjectOfType<PlayArea>().numTilesToRotate += 1;

        // Restarts the countdown from the new, shorter interval.
        ResetEnemyCooldown();
    }

    private void NewEnemy()
    {
        chatBox.AddText("<color=green>Locking on to a new enemy vessel!</color>");
        // This refills the hull. EnemyHPMax is only set where it is declared, so every enemy has
        // the same hull.
        EnemyHP = EnemyHPMax;
        ResetEnemyCooldown();
    }

    void ResetEnemyCooldown()
    {
        incomingWarningGiven = false;
        EnemyFireCooldown = EnemyFireInterval;
    }

    void CheckEngineStatus()
    {
        engineChatterCooldown -= Time.deltaTime;
        if (engineChatterCooldown <= 0 && !ship.shipSystemMap["Engines"].isPowered && ship.shipSystemMap["Engines"].Value < .5f)
        {
            // Limits the engine warning to once per ten seconds while engines are unpowered and
            // below half.
            engineChatterCooldown = 10;
            chatBox.EngineWarningText();
        }
    }

    void CheckLifeSupportStatus()
    {
        // The cooldown drains twice as fast below half oxygen, so warnings repeat about every five
        // seconds instead of ten.
        lsChatterCooldown -= Time.deltaTime * (ship.shipSystemMap["O2"].Value < .5 ? 2 : 1);
        if (lsChatterCooldown <= 0 && !ship.shipSystemMap["O2"].isPowered)
        {
            if (ship.shipSystemMap["O2"].Value < .25)
            {
                lsChatterCooldown = 10;
                chatBox.LifeSupportWarningExtremeText();
            }
            else if (ship.shipSystemMap["O2"].Value < .5f)
            {
                lsChatterCooldown = 10;
                chatBox.LifeSupportWarningText();
            }
        }
    }

    void UpdateRankAndKills()
    {
        // Defaults to the last rank, so a rank past the end of the list keeps the top title
        // instead of indexing out of range.
        string r = ranks[ranks.Length - 1];
        if (rank < ranks.Length)
        {
            r = ranks[rank];
        }
        RankText.text = "Rank: " + r;
        KillsText.text = "Kills: " + kills.ToString();

        // The second pair of labels is updated every frame so the final-score panel is already
        // current.
        RankText2.text = "Final Rank: " + r;
        KillsText2.text = "Kills: " + kills.ToString();
    }
}
