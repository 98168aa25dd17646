/*
 * Front end for the three skill trees. Button events arrive with a Tree value and go to the
 * matching SkillTree, and any Tree other than Resolve or Power goes to the agility tree. A
 * successful unlock is also added to PlayerStats.unlockedSkills, and PlayerStats.HighestCost is
 * refreshed to the largest next price across all trees. openUI and closeUI show the tree menu and
 * hide the three tree panels, and Start records the starting highest cost and then hides this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
/*
 * responsible for managing skill trees, interact with button and unlocking power.
 */
public class SkillTreeManager : MenuNav
{
    public GameObject resolveTreeObject;
    public GameObject powerTreeObject;
    public GameObject agilityTreeObject;
    
    public GameObject treeMenuObject;
    public SkillTree resolveTree;
    public SkillTree powerTree;
    public SkillTree agilityTree;

    [SerializeField] private string upgradeColor, greyColor;

    public Color unlockedColor, lockedColor;

    public bool unlockSkill(SkillTree.Skill skill, SkillTree.Tree tree)
    {
        bool unlocked = false;
        // isUnlockable is checked first, so a skill with missing prerequisites is never charged;
        // the tree's unlockSkill then checks ownership and essence.
        if (tree == SkillTree.Tree.Resolve)
        {
            if (resolveTree.isUnlockable(skill))
            {
                unlocked = resolveTree.unlockSkill(skill);
            }
        } 
        else if (tree == SkillTree.Tree.Power) 
        {
            if (powerTree.isUnlockable(skill))
            {
                unlocked = powerTree.unlockSkill(skill);
            }
        } 
        else 
        {
            if (agilityTree.isUnlockable(skill))
            {
                unlocked = agilityTree.unlockSkill(skill);
            }
        }

        if (unlocked)
        {
            // Recording the skill here lets each tree's updateUI mark it on its button later.
            PlayerStats.Instance.unlockedSkills.Add(skill);
            Debug.Log(skill + " added");
        }

        // Recomputed even after a failed unlock; once the list above is no longer empty, each
        // tree's price switches from the flat treeCost to its real next cost.
        PlayerStats.Instance.HighestCost = getHighestCost();
        
        return unlocked;
    }

    public void updatePopup(SkillTree.Skill skill, SkillTree.Tree tree)
    {
        switch (tree)
        {
            case SkillTree.Tree.Resolve:
                resolveTree.updatePopup(skill);
                break;
            case SkillTree.Tree.Power:
                powerTree.updatePopup(skill);
                break;
            default:
                agilityTree.updatePopup(skill);
                break;
        }
    }

    public void disablePopup(SkillTree.Tree tree)
    {
        switch (tree)
        {
            case SkillTree.Tree.Resolve:
                resolveTree.disablePopup();
                break;
            case SkillTree.Tree.Power:
                powerTree.disablePopup();
                break;
            default:
                agilityTree.disablePopup();
                break;
        }
    }
    
    public void openUI()
    {
        treeMenuObject.SetActive(true);
        transform.Find("Essence").GetComponent<Text>().text = "Essence: " + PlayerStats.Instance.PlayerEssence;
        // Only the menu is shown; all three tree panels stay hidden until one is picked.
        resolveTreeObject.SetActive(false);
        powerTreeObject.SetActive(false);
        agilityTreeObject.SetActive(false);
    }

    public void closeUI()
    {
        resolveTreeObject.SetActive(false);
        powerTreeObject.SetActive(false);
        agilityTreeObject.SetActive(false);
    }

    public void exitButton()
    {
        LevelInfo.Instance.upgradeScreen();
    }

    public int getHighestCost()
    {
        // Example: tree results of 20, 30 and 0 give 30.
        return Mathf.Max(resolveTree.getHighestCost(), powerTree.getHighestCost(), agilityTree.getHighestCost());
    }

    // Start is called before the first frame update
    void Start()
    {
        player = GameObject.Find("hero1");
        PlayerStats.Instance.HighestCost = getHighestCost();
        // Hides itself once the starting cost is recorded, so the screen stays closed until
        // something activates it.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
