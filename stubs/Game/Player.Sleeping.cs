// Stand-in for the game's sleep: a bed to lie in at night, the world clock skipped to morning and the sleeper waking.
using System;
using UnityEngine;

public partial class Bed : MonoBehaviour, Interactable
{
    /// <summary>A player lies down, at night only.</summary>
    public bool Interact(Humanoid human, bool repeat, bool alt)
    {
        if (repeat || !(human is Player player) || !EnvMan.IsNight()) return false;
        player.SetInBed(true);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public partial class EnvMan
{
    public float m_dayLengthSec = 1800f;

    /// <summary>0 at midnight, 0.25 at sunrise, 0.75 at sunset.</summary>
    public float GetDayFraction() => (float)(ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec);

    public static bool IsNight()
    {
        float fraction = instance.GetDayFraction();
        return fraction < 0.25f || fraction > 0.75f;
    }

    /// <summary>The clock jumps to the next sunrise.</summary>
    public void SkipToMorning()
    {
        double now = ZNet.instance.GetTimeSeconds();
        double morning = (Math.Floor(now / m_dayLengthSec) + 0.25) * m_dayLengthSec;
        ZNet.instance.SetNetTime(morning > now ? morning : morning + m_dayLengthSec);
    }
}

public partial class Game
{
    private bool m_sleeping;

    /// <summary>With everyone (the local player) in bed at night, the night is skipped; the sleepers wake the frame after.</summary>
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        if (m_sleeping)
        {
            m_sleeping = false;
            player.SetSleeping(false);
        }
        else if (player.InBed() && EnvMan.IsNight())
        {
            player.SetSleeping(true);
            EnvMan.instance.SkipToMorning();
            m_sleeping = true;
        }
    }
}

public partial class Player
{
    private bool m_inBed;
    private bool m_sleeping;

    public bool InBed() => m_inBed;
    public void SetInBed(bool inBed) => m_inBed = inBed;
    public bool IsSleeping() => m_sleeping;

    /// <summary>Falls asleep or wakes; waking gets the player out of bed.</summary>
    public void SetSleeping(bool sleep)
    {
        if (m_sleeping == sleep) return;
        m_sleeping = sleep;
        if (!sleep) m_inBed = false;
    }
}
