/*
 * Holds the ship's systems and turns the tile grid's power into their values each frame. A system
 * whose connector tile is powered and faces it charges up; otherwise it drains and its indicator
 * blinks. Start builds a name-keyed map holding the same system objects as the array, so
 * GameController and TakeDamage see the same values Update changes. TakeDamage splits a hit
 * between shields and hull and starts a short screen shake that Update plays out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ship : MonoBehaviour
{
    ChatBox chatBox;

    public GameObject PlayArea;
    public Color SystemOfflineColor;
    public Color SystemOfflineAltColor;
    public Color SystemAlarmColor;
    public Color SystemOnlineColor;

    public Color SystemOnlineTextColor;
    public Color SystemOfflineTextColor;

    public RectTransform screenShakeTransform;

    [System.Serializable]
    public class ShipSystem
    {
        public string Name;
        public float Value;
        public int ConnectorIndex;
        public int ConnectorDir;
        public GameObject BarGameObject;
        public GameObject TargetObject;
        public Text LabelObject;

        public bool isPowered;

        public float growthPerSecond = .25f;
        public float decayPerSecond = .1f;
    }

    public AudioClip SoundPowerUp;

    float blinkTimer;
    public ShipSystem[] shipSystems;
    public Dictionary<string, ShipSystem> shipSystemMap;

    float screenShakeTimer;
    GameController gameController;

    // Start is called before the first frame update
    void Start()
    {
        shipSystemMap = new Dictionary<string, ShipSystem>();
        foreach (ShipSystem s in shipSystems) {
            // If systems share a Name, only the last one ends up in the map.
            shipSystemMap[s.Name] = s;
        }

        chatBox = FindObjectOfType<ChatBox>();
        gameController = FindObjectOfType<GameController>();
    }

    void AddSystem(ShipSystem ss)
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Values neither grow nor decay while paused or after game over.
        if (gameController.isGameOver || gameController.Paused)
        {
            return;
        }

        blinkTimer += Time.deltaTime;

        if (screenShakeTimer > 0)
        {
            screenShakeTimer -= Time.deltaTime;
            if (screenShakeTimer <= 0)
            {
                screenShakeTransform.anchoredPosition = Vector2.zero;
            } else
            {
                // The amplitude scales with the time left, so the shake fades out over the half
                // second set in TakeDamage; at 0.25 s left the horizontal swing reaches 12.5.
                screenShakeTransform.anchoredPosition = new Vector2( Mathf.Sin(Time.fixedTime * 50) * 50 * screenShakeTimer,
                    Mathf.Sin(Time.fixedTime * 25) * 25 * screenShakeTimer);
            }
        }
        
        foreach(ShipSystem s in shipSystems)
        {
            // ConnectorIndex is a sibling index in the grid, so the system follows whichever tile
            // currently occupies that slot.
            Tile t = PlayArea.transform.GetChild(s.ConnectorIndex).GetComponent<Tile>();

            if (t != null && t.isPowered && t.HasConnectionTowards(s.ConnectorDir))
            {
                s.Value = Mathf.Clamp01(s.Value + s.growthPerSecond * Time.deltaTime);

                s.TargetObject.GetComponent<Image>().color = SystemOnlineColor;
                s.LabelObject.color = SystemOnlineTextColor;

                // The power-up sound plays only on the frame a system switches from unpowered to
                // powered.
                if (!s.isPowered)
                {
                    s.isPowered = true;
                    AudioSource.PlayClipAtPoint(SoundPowerUp, Camera.main.transform.position, .25f);
                }
            } else
            {
                s.isPowered = false;
                s.Value = Mathf.Clamp01(s.Value - s.decayPerSecond * Time.deltaTime);

                // Doubling blinkTimer and flooring it changes value every half second, so the
                // offline colors alternate at that rate. The alarm color is used when the value is
                // below half.
                if (Mathf.FloorToInt(blinkTimer * 2) % 2 == 0)
                {
                    if (s.Value < .5f)
                    {
                        s.TargetObject.GetComponent<Image>().color = SystemAlarmColor;
                        s.LabelObject.color = SystemAlarmColor;
                    } else
                    {
                        s.TargetObject.GetComponent<Image>().color = SystemOfflineAltColor;
                        s.LabelObject.color = SystemOfflineTextColor;
                    }
                } else
                {
                    s.TargetObject.GetComponent<Image>().color = SystemOfflineColor;
                    s.LabelObject.color = SystemOfflineTextColor;
                }
            }

            RectTransform rectTrans = s.BarGameObject.GetComponent<RectTransform>();
            // Lowers the bar's top edge by the empty fraction of 300 units, so Value 0.25 gives
            // -225.
            rectTrans.offsetMax = new Vector2(rectTrans.offsetMax.x, -300 * (1-s.Value));
        }
    }

    public void TakeDamage(float amount)
    {
        // Shields absorb up to half a hit in proportion to their value. With shields at 1 and a
        // 0.3 hit, 0.15 goes to shields and 0.15 to hull.
        float shieldDamage = Mathf.Clamp01(Mathf.Lerp(0, .5f, shipSystemMap["Shields"].Value)) * amount;
        float hullDamage = amount - shieldDamage;
        // Shields lose twice what they absorb, so in the example above they drop from 1 to 0.7
        // while the hull drops by 0.15.
        shipSystemMap["Shields"].Value = Mathf.Clamp01(shipSystemMap["Shields"].Value - shieldDamage * 2);
        shipSystemMap["Hull"].Value = Mathf.Clamp01(shipSystemMap["Hull"].Value - hullDamage);

        chatBox.TakeDamageText(shieldDamage, shipSystemMap["Shields"].Value, hullDamage, shipSystemMap["Hull"].Value);
        screenShakeTimer = .5f;
    }
}
