/*
 * Models one skill tree and its prices. It keeps the tree's SkillButtons, decides which skills can
 * be bought from a fixed prerequisite table, charges essence, and keeps the buttons and the cost
 * popup up to date. Start tags every button with this tree and calls updateUI, which copies
 * unlocks from PlayerStats.unlockedSkills onto the buttons and then recomputes availability, so
 * earlier progress shows when the tree opens. A price is a button's essenceCost times this tree's
 * treeCost, truncated to an int. Buttons reach this class through SkillTreeManager, which picks
 * the tree.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillTree : MenuNav
{
    /// <summary>
    /// The inspector list of button objects; Start rebuilds skillButtons from it, overwriting
    /// whatever skillButtons held before.
    /// </summary>
    public GameObject[] skillButtonGameObjects;
    public SkillButton[] skillButtons;

    public Tree currTree;

    /// <summary>
    /// Multiplier applied to every essenceCost in this tree, and also the flat price getHighestCost
    /// reports while no skill is owned.
    /// </summary>
    [SerializeField] private float treeCost;

    public GameObject popup;

    /// <summary>
    /// Skills of all three trees share this enum; a tree can only act on skills whose buttons are
    /// in its skillButtons.
    /// </summary>
    public enum Skill
    {
        Resolve,
        HealthI,
        HealthII,
        Retaliate,
        Sturdy,
        KillShield, 
        HealthIII,
        Shockwave,
        Lifesteal,
        SecondChance,
        Power,
        CriticalStrikes,
        FireRateI,
        MoreForceI,
        OneShot,
        FireRateII,
        MoreForceII,
        Knockback,
        OneKill,
        TwoTap,
        PowerPush,
        PiercingShots,
        UltimateAbility,
        PrecisionMastery,
        Agility,
        MovementI,
        BlinkSpeedI,
        MovementII,
        BlinkSpeedII,
        CooldownReductionI,
        MovementIII,
        BlinkSpeedIII,
        CooldownReductionII,
        DodgeSense,
        KillRefresh
    }

    public enum Tree
    {
        Resolve,
        Power,
        Agility
    }

    void Start()
    {
        skillButtons = new SkillButton[skillButtonGameObjects.Length];
        for (int i = 0; i < skillButtonGameObjects.Length; i++)
        {
            skillButtons[i] = skillButtonGameObjects[i].GetComponent<SkillButton>();
            // Tags each button with this tree so SkillTreeManager routes its click and hover calls
            // back here.
            skillButtons[i].tree = currTree;
        }
        updateUI();
    }

    public bool isUnlocked(Skill skill)
    {
        SkillButton skillButton = getSkillButton(skill);
        return skillButton != null && skillButton.isUnlocked;
    }

    public bool unlockSkill(Skill skill)
    {
        SkillButton skillButton = getSkillButton(skill);

        if (skillButton != null && !skillButton.isUnlocked)
        {
            // Essence is spent before anything is marked; if spendEssence refuses, the skill stays
            // locked and false is returned. Example: essenceCost 1.5 with treeCost 10 charges 15.
            if (!PlayerStats.Instance.spendEssence((int)(skillButton.essenceCost * treeCost)))
            {
                return false;
            }
            skillButton.isUnlocked = true;
            PlayerStats.Instance.unlockSkill(skill);
            // updateUI re-evaluates prerequisites, so the skills that depend on the new one become
            // available at once.
            updateUI();
            return true;
        }
        return false;
    }

    public bool isUnlockable(Skill skill)
    {
        SkillButton skillButton = getSkillButton(skill);
        // A skill with no button in this tree, or one already owned, cannot be bought here; this
        // also rejects other trees' skills before the switch below.
        if (skillButton == null || skillButton.isUnlocked)
        {
            return false;
        }
        // Each case names a skill's prerequisite, and where several are joined with ||, owning any
        // one is enough. The default branches return true for the root skills Resolve, Power and
        // Agility, and for any skill not listed.
        switch (currTree)
        {
            case Tree.Resolve:
                switch (skill)
                {
                    case Skill.HealthI:
                        return isUnlocked(Skill.Resolve);
                    case Skill.Retaliate:
                    case Skill.HealthII:
                    case Skill.Sturdy:
                        return isUnlocked(Skill.HealthI);
                    case Skill.HealthIII:
                        return isUnlocked(Skill.HealthII);
                    case Skill.KillShield:
                        return isUnlocked(Skill.Sturdy);
                    case Skill.Shockwave:
                        return isUnlocked(Skill.Retaliate);
                    case Skill.Lifesteal:
                    case Skill.SecondChance:
                        // Example: Lifesteal opens after HealthI, Retaliate and Shockwave, or
                        // after HealthI, Sturdy and KillShield.
                        return isUnlocked(Skill.Shockwave) || isUnlocked(Skill.KillShield);
                    default:
                        return true;
                }
            case Tree.Power:
                switch (skill)
                {
                    case Skill.CriticalStrikes:
                    case Skill.FireRateI:
                    case Skill.MoreForceI:
                        return isUnlocked(Skill.Power);
                    case Skill.MoreForceII:
                        return isUnlocked(Skill.MoreForceI);
                    case Skill.FireRateII:
                    case Skill.Knockback:
                        return isUnlocked(Skill.FireRateI);
                    case Skill.OneShot:
                        return isUnlocked(Skill.CriticalStrikes);
                    case Skill.OneKill:
                        return isUnlocked(Skill.OneShot);
                    case Skill.TwoTap:
                        return isUnlocked(Skill.FireRateII);
                    case Skill.PiercingShots:
                        return isUnlocked(Skill.Knockback);
                    case Skill.PowerPush:
                        return isUnlocked(Skill.MoreForceII);
                    case Skill.PrecisionMastery:
                        return isUnlocked(Skill.OneKill);
                    case Skill.UltimateAbility:
                        return isUnlocked(Skill.PowerPush) || isUnlocked(Skill.PiercingShots) || isUnlocked(Skill.TwoTap);
                    default:
                        return true;
                }
            case Tree.Agility:
                switch (skill)
                {
                    case Skill.MovementI:
                    case Skill.BlinkSpeedI:
                        return isUnlocked(Skill.Agility);
                    case Skill.MovementII:
                        return isUnlocked(Skill.MovementI);
                    case Skill.BlinkSpeedII:
                        return isUnlocked(Skill.BlinkSpeedI);
                    case Skill.CooldownReductionI:
                        return isUnlocked(Skill.MovementI) || isUnlocked(Skill.BlinkSpeedI);
                    case Skill.BlinkSpeedIII:
                        return isUnlocked(Skill.BlinkSpeedII);
                    case Skill.MovementIII:
                        return isUnlocked(Skill.MovementII);
                    case Skill.CooldownReductionII:
                        return isUnlocked(Skill.CooldownReductionI);
                    case Skill.DodgeSense:
                    case Skill.KillRefresh:
                        return isUnlocked(Skill.MovementIII) || isUnlocked(Skill.CooldownReductionII) || isUnlocked(Skill.BlinkSpeedIII);
                    default:
                        return true;
                }
            default:
                return false;
        }
    }

    private SkillButton getSkillButton(Skill skill)
    {
        foreach (SkillButton skillButton in skillButtons)
        {
            // Linear scan where the first button with a matching skill wins; a miss is logged and
            // returns null, which callers check.
            if (skillButton.skill == skill)
            {
                return skillButton;
            }
        }
        Debug.Log("Skill " + skill + " was not found.");
        return null;
    }

    public int getHighestCost()
    {
        // Starts at 0, so if no skill is currently available the result is 0 once any skill is
        // owned.
        float highest = 0;
        foreach (var skillButton in skillButtons)
        {
            // Only skills currently available count, so this is the dearest next purchase in this
            // tree. Example: available costs 2 and 3 with treeCost 10 give 30.
            if (isUnlockable(skillButton.skill) && skillButton.essenceCost > highest)
            {
                highest = skillButton.essenceCost;
            }
        }

        // While the player owns no skill in any tree, the result is treeCost itself, the price of
        // a skill whose essenceCost is 1.
        if (PlayerStats.Instance.unlockedSkills.Count == 0)
        {
            return (int)treeCost;
        }
        return (int)(highest * treeCost);
    }

    public void updateUI()
    {
        updateEssence();
        // This list also holds other trees' skills; they have no button here, so getSkillButton
        // logs and returns null and they are skipped.
        foreach (Skill skill in PlayerStats.Instance.unlockedSkills)
        {
            SkillButton skillButton = getSkillButton(skill);
            if (skillButton != null)
            {
                skillButton.isUnlocked = true;
            }
        }

        // Runs after the unlock marks above, because availability depends on which prerequisites
        // are owned.
        foreach (var skillButton in skillButtons)
        {
            skillButton.isUnlockable = isUnlockable(skillButton.skill);
            skillButton.updateButtonState();
        }
    }

    public void updateEssence()
    {
        // Looks up the Essence text under this tree's parent, so the tree must sit beside that
        // object.
        transform.parent.Find("Essence").GetComponent<Text>().text = "Essence: " + PlayerStats.Instance.PlayerEssence;
    }

    public void updatePopup(Skill skill)
    {
        SkillButton skillButton = getSkillButton(skill);
        if (skillButton == null)
        {
            return;
        }
        
        popup.SetActive(true);
        // Places the popup 84 units to the right of the hovered button, in the button's anchored
        // coordinates.
        Vector2 offset = new Vector2(84f, 0);
        popup.GetComponent<RectTransform>().anchoredPosition = skillButton.GetComponent<RectTransform>().anchoredPosition + offset;
        popup.transform.Find("Title").GetComponent<Text>().text = skillButton.skillName;
        popup.transform.Find("Description").GetComponent<Text>().text = skillButton.description;
        // Uses the same formula as unlockSkill, so the shown cost matches what a click charges.
        popup.transform.Find("Cost").GetComponent<Text>().text = (int)(skillButton.essenceCost * treeCost) + " Essence";
    }

    public void disablePopup()
    {
        popup.SetActive(false);
    }
}
