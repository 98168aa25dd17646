/*
 * Holds the player's essence and the list of unlocked skills, and works out every skill-based stat
 * from that list. One instance survives scene loads through Awake. Each stat property rescans the
 * list whenever it is read, so unlocking a skill changes every dependent value at once.
 * unlockSkill also runs one-off effects on other singletons. speedBoost starts a coroutine that
 * lowers baseSpeed over time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static SkillTree;

public class PlayerStats : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake. Any later duplicate destroys its own GameObject.
    /// </summary>
    public static PlayerStats Instance;

    [field: SerializeField]
    public int PlayerEssence { get; set; }

    [SerializeField] private int maxLevels;
    [SerializeField] private int baseEssenceCost;
    
    // Base stats
    [SerializeField] private int baseSpeed;
    [SerializeField] private int origSpeed;
    [SerializeField] private int baseHealth;
    [SerializeField] private int baseForce;

    [SerializeField] private int speedLevels;
    [SerializeField] private int forceLevels;

    public List<Skill> unlockedSkills;

    private bool speedBoosted = false;
    
    /// <summary>
    /// Essence is scaled by EssenceGainMultiplier, so with KillRefresh unlocked a value of 5 adds
    /// 10.
    /// </summary>
    public void increaseEssence(int value)
    {
        PlayerEssence += value * EssenceGainMultiplier;
    }

    public int ForceCost { get; private set; } = 15;

    /// <summary>
    /// The count comes straight from unlockedSkills, so a skill added twice counts twice.
    /// </summary>
    public int NumSkillsUnlocked
    {
        get => unlockedSkills.Count;
        set
        {
        }
    }

    public int HitsTaken { get; set; } = 0;
    public int RoomsSinceRecallUse { get; set; } = 0;
    public int RoomsSinceAbilityUse { get; set; } = 0;
    public int HighestCost { get; set; } = 0;

    /// <summary>
    /// Linear scan with enum equality, so each stat read costs time in proportion to the number of
    /// unlocked skills.
    /// </summary>
    private bool isUnlocked(Skill skill)
    {
        foreach (Skill unlockedSkill in unlockedSkills)
        {
            if (unlockedSkill == skill)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// On a shortfall it returns false and leaves essence unchanged. Spending exactly the current
    /// amount succeeds and leaves 0.
    /// </summary>
    public bool spendEssence(int amount)
    {
        if (amount > PlayerEssence)
        {
            return false;
        }

        PlayerEssence -= amount;
        return true;
    }
    
    /// <summary>
    /// The skill is added before its effect runs, and nothing stops a duplicate. The effects call
    /// LevelInfo, BulletPool and a scene object named "hero1", so those must exist when a matching
    /// skill is unlocked.
    /// </summary>
    public void unlockSkill(Skill skill)
    {
        unlockedSkills.Add(skill);
        if (skill == Skill.HealthI || skill == Skill.HealthII || skill == Skill.Resolve)
        {
            LevelInfo.Instance.getHealed(2);
        } 
        else if (skill == Skill.HealthIII)
        {
            LevelInfo.Instance.getHealed(4);
        } 
        else if (skill == Skill.SecondChance)
        {
            SecondChanceEnabled = true;
            LevelInfo.Instance.activateHalo();
        }
        else if (skill == Skill.UltimateAbility)
        {
            GameObject.Find("hero1").GetComponent<Abilities>().enableUlt();
        }
        else if (skill == Skill.PrecisionMastery)
        {
            BulletPool.Instance.updateToCrit();
        }
    }

    /// <summary>
    /// Tiers are checked from highest to lowest and only the first match applies, so bonuses do not
    /// stack. With baseHealth 10 and both HealthI and HealthII, the result is 16, not 20.
    /// </summary>
    public int PlayerHealth
    {
        get
        {
            if (isUnlocked(Skill.HealthIII))
            {
                return baseHealth + 10;
            } 
            else if (isUnlocked(Skill.HealthII))
            {
                return baseHealth + 6;
            } 
            else if (isUnlocked(Skill.HealthI))
            {
                return baseHealth + 4;
            } 
            else if (isUnlocked(Skill.Resolve))
            {
                return baseHealth + 2;
            }
            return baseHealth;
        }
        // The setter writes the base value only. The tier bonus is added again on the next read.
        set => baseHealth = value;
    }

    public bool RetaliateEnabled
    {
        get => isUnlocked(Skill.Retaliate);
    }

    public float SturdyChance
    {
        get
        {
            if (!isUnlocked(Skill.Sturdy))
            {
                return 0f;
            }
            return 0.2f;
        }
    }

    public bool KillShieldEnabled
    {
        get => isUnlocked(Skill.KillShield);
    }

    public float LifestealChance
    {
        get
        {
            if (!isUnlocked(Skill.Lifesteal))
            {
                return 0f;
            }
            return 0.2f;
        }
    }

    public bool GroundSlamEnabled
    {
        get => isUnlocked(Skill.Shockwave);
    }

    public bool SecondChanceEnabled { get; set; }

    /// <summary>
    /// Only the highest movement tier applies. It multiplies the current baseSpeed, which
    /// speedDecay raises and lowers during a boost.
    /// </summary>
    public float PlayerSpeed
    {
        get
        {
            if (isUnlocked(Skill.MovementIII))
            {
                return baseSpeed * 1.5f;
            }
            if (isUnlocked(Skill.MovementII))
            {
                return baseSpeed * 1.3f;
            }
            if (isUnlocked(Skill.MovementI))
            {
                return baseSpeed * 1.2f;
            }
            if (isUnlocked(Skill.Agility))
            {
                return baseSpeed * 1.1f;
            }
            return baseSpeed;
        }
        // The cast to int drops the fraction, so 7.8 is stored as 7.
        private set => baseSpeed = (int) value;
    }

    /// <summary>
    /// The factor goes down as the tier goes up: 1, then 0.5, 0.33 and 0.1.
    /// </summary>
    public float BlinkSpeed
    {
        get
        {
            if (isUnlocked(Skill.BlinkSpeedIII))
            {
                return 0.1f;
            }
            if (isUnlocked(Skill.BlinkSpeedII))
            {
                return 0.33f;
            }
            if (isUnlocked(Skill.BlinkSpeedI))
            {
                return 0.5f;
            }
            return 1f;
        }
    }

    /// <summary>
    /// As with BlinkSpeed, the highest tier gives the smallest factor.
    /// </summary>
    public float CooldownReduction
    {
        get
        {
            if (isUnlocked(Skill.CooldownReductionII))
            {
                return 0.33f;
            }
            if (isUnlocked(Skill.CooldownReductionI))
            {
                return 0.66f;
            }
            return 1f;
        }
    }

    public float DodgeChance
    {
        get
        {
            // While a speed boost is running, dodging is certain whatever skills are unlocked.
            if (speedBoosted)
            {
                return 1f;
            }
            
            if (isUnlocked(Skill.DodgeSense))
            {
                return 0.4f;
            }

            return 0f;
        }
    }

    /// <summary>
    /// Returns 2 only when KillRefresh is unlocked. increaseEssence uses this value.
    /// </summary>
    public int EssenceGainMultiplier
    {
        get
        {
            if (!isUnlocked(Skill.KillRefresh))
            {
                return 1;
            }
            return 2;
        }
    }

    public bool KillRefreshEnabled
    {
        get => isUnlocked(Skill.KillRefresh);
    }

    public int PlayerForce
    {
        get => baseForce;
        set => baseForce = value;
    }

    public float ForceGainMultiplier
    {
        get
        {
            if (isUnlocked(Skill.MoreForceII))
            {
                return 2.5f;
            }
            if (isUnlocked(Skill.MoreForceI))
            {
                return 2f;
            }
            if (isUnlocked(Skill.Power))
            {
                return 1.5f;
            }
            return 1f;
        }
    }

    public float FireRate
    {
        get
        {
            if (isUnlocked(Skill.FireRateII))
            {
                return 1.4f;
            }
            if (isUnlocked(Skill.FireRateI))
            {
                return 1.2f;
            }
            return 1f;
        }
    }

    /// <summary>
    /// PrecisionMastery sets crit chance to 1, which outranks the 0.25 from CriticalStrikes.
    /// </summary>
    public float CriticalChance
    {
        get
        {
            if (isUnlocked(Skill.PrecisionMastery))
            {
                return 1f;
            }
            if (isUnlocked(Skill.CriticalStrikes))
            {
                return 0.25f;
            }
            return 0f;
        }
    }

    public float CriticalDamage
    {
        get
        {
            if (!isUnlocked(Skill.PrecisionMastery))
            {
                return 2f;
            }

            return 3f;
        }
    }

    /// <summary>
    /// The Knockback skill also raises bullet speed. PiercingShots takes precedence over it.
    /// </summary>
    public float BulletSpeed
    {
        get
        {
            if (isUnlocked(Skill.PiercingShots))
            {
                return 1.5f;
            }
            if (isUnlocked(Skill.Knockback))
            {
                return 1.25f;
            }
            return 1f;
        }
    }

    /// <summary>
    /// Without the skill, knockback is halved rather than removed.
    /// </summary>
    public float Knockback
    {
        get
        {
            if (!isUnlocked(Skill.Knockback))
            {
                return 0.5f;
            }
            return 1f;
        }
    }

    public bool PiercingEnabled
    {
        get => isUnlocked(Skill.PiercingShots);
    }

    public bool OneKillEnabled
    {
        get => isUnlocked(Skill.OneKill);
    }

    public bool OneShotEnabled
    {
        get => isUnlocked(Skill.OneShot);
    }

    public bool ForcePushEnabled
    {
        get => isUnlocked(Skill.PowerPush);
    }

    public float DoubleShotChance
    {
        get
        {
            if (!isUnlocked(Skill.TwoTap))
            {
                return 0f;
            }
            return 0.2f;
        }
    }
    
    public bool UltEnabled
    {
        get => isUnlocked(Skill.UltimateAbility);
    }

    public bool PrecisionMasteryEnabled
    {
        get => isUnlocked(Skill.PrecisionMastery);
    }
    
    /// <summary>
    /// With the default ForceCost of 15 this comes to 120.
    /// </summary>
    public int UltCost { get => ForceCost * 8; }

    [field: SerializeField]
    public bool GodEnabled { get; set; } = false;

    /// <summary>
    /// The first instance becomes the singleton and is kept across scene loads. Later copies
    /// destroy their whole GameObject, not just this component.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        } 
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only skills and essence are reset. SecondChanceEnabled, the hit and room counters and
    /// baseSpeed keep their values.
    /// </summary>
    public void clearStats()
    {
        unlockedSkills.Clear();
        PlayerEssence = 0;
    }

    /// <summary>
    /// StopAllCoroutines restarts the decay from the doubled speed on each new boost. It also stops
    /// any other coroutine running on this component.
    /// </summary>
    public void speedBoost()
    {
        speedBoosted = true;
        StopAllCoroutines();
        StartCoroutine(speedDecay());
    }

    /// <summary>
    /// Over 0.7 seconds, baseSpeed falls in a straight line from twice origSpeed to origSpeed. With
    /// origSpeed 5 it starts at 10 and is 7 halfway, since 7.5 is truncated.
    /// </summary>
    IEnumerator speedDecay()
    {
        for (float i = 0; i < 0.7f; i += Time.deltaTime)
        {
            baseSpeed = (int)Mathf.Lerp(origSpeed * 2, origSpeed, i/0.7f);
            yield return null;
        }

        // Once the loop ends, the exact original speed is restored, because the last interpolated
        // frame may not reach it.
        speedBoosted = false;
        baseSpeed = origSpeed;
    }
}
