/*
 * Keeps a rolling on-screen log of crew messages. Every public method sends its line through
 * AddText, which appends it, trims the list to the newest few and rewrites the single child Text
 * from the list. Lines may carry rich-text color tags. The combat methods pick which line to post
 * from the numbers the caller passes in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChatBox : MonoBehaviour
{
    Text text;
    List<string> chatLines;
    /// <summary>
    /// With 4, posting a fifth line drops the oldest one.
    /// </summary>
    int maxChatLines = 4;

    string[] phaser25 = new string[] {
        "Direct hit! We've breached their hull!",
        "Direct hit to their port nacelle!",
    };

    string[] phaser = new string[] {
        "We've hit them. Shields are weakening.",
        "Hit, but their shields are still holding.",
    };

    private void OnEnable()
    {
        // The list is recreated on every enable, so re-enabling clears the log before the alert
        // line is posted.
        chatLines = new List<string>();

        text = transform.GetComponentInChildren<Text>();

        AddText("<color=red>RED ALERT! Shields Up!</color>");
    }

    void Update()
    {
    }

    public void AddText(string s)
    {
        chatLines.Add(s);
        while (chatLines.Count > maxChatLines)
        {
            chatLines.RemoveAt(0);
        }

        RefreshText();
    }

    private void RefreshText()
    {
        text.text = string.Join("\n", chatLines.ToArray());
    }

    public void FirePhasersText(float damage, float enemyMaxHP, float enemyHP)
    {
        // This is the ratio of remaining to maximum hull: 20 of 100 gives 0.2, so the line is
        // picked from phaser25.
        if (enemyHP / enemyMaxHP < .25f)
        {
            AddText(phaser25[Random.Range(0, phaser25.Length)]);
        } else
        {
            AddText(phaser[Random.Range(0, phaser.Length)]);
        }
    }

    public void EnemyKilledText()
    {
        AddText("<color=red>Target destroyed!</color>");
    }

    public void TakeDamageText(float shieldDamage, float shieldsLeft, float hullDamage, float hullLeft)
    {
        AddText("We've been hit! Damage reports coming in.");

        // These are checked in order, and at most one follows the first line. With full shields
        // and a 0.3 hit, Ship passes 0.15 shield and 0.15 hull damage, so no branch matches and
        // only the first line shows. With no shields the whole hit is hull damage, so the
        // direct-hit line appears unless the hull left is below it.
        if (hullDamage > hullLeft)
        {
            AddText("<color=red>Another hit like that and we're toast!</color>");
        } else if (hullDamage > shieldDamage)
        {
            AddText("Direct hit to our hull!");
        } else if (hullDamage <= .01f)
        {
            AddText("Our shields are holding...for now.");
        }
    }

    public void EngineWarningText()
    {
        AddText("We need engines to evade torpedos!");
    }

    public void LifeSupportWarningText()
    {
        AddText("Life Support systems need power now!");
    }

    public void LifeSupportWarningExtremeText()
    {
        AddText("<color=red>...oxygen...levels...critical...</color>");
    }
}
