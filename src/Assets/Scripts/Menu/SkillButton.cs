/*
 * One clickable node in a skill tree. It holds the skill's inspector data, forwards clicks and
 * hovers to the SkillTreeManager, and shows one of three states. It marks itself unlocked only
 * after the manager reports that the purchase went through.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class SkillButton : MonoBehaviour
{
    public GameObject skillTreeManagerObject;
    private SkillTreeManager skillTreeManager;
    
    public SkillTree.Skill skill;
    public SkillTree.Tree tree;
    public bool isUnlockable = true;

    public string skillName;
    public Sprite icon;
    public string description, unlockableDescription;

    public float essenceCost;

    public bool isUnlocked = false;

    // Start is called before the first frame update
    void Start()
    {
        skillTreeManager = skillTreeManagerObject.GetComponent<SkillTreeManager>();
    }

    public void onClick()
    {
        // Owned skills return early, so clicking them never sends another purchase request.
        if (isUnlocked)
        {
            return;
        }
        
        if (skillTreeManager.unlockSkill(skill, tree))
        {
            isUnlocked = true;
        }
    }

    public void onHover()
    {
        skillTreeManager.updatePopup(skill, tree);
    }

    public void onLeave()
    {
        skillTreeManager.disablePopup(tree);
    }

    public void updateButtonState()
    {
        Button button = GetComponent<Button>();
        // Fetched again here because SkillTree.Start can call this before this button's own Start
        // has cached the manager.
        skillTreeManager = skillTreeManagerObject.GetComponent<SkillTreeManager>();
        // ColorBlock is a struct, so the edited copy has to be assigned back to the button below.
        var colorBlock = button.colors;
        
        // Unlocked and unavailable buttons are both disabled and differ only in their disabled
        // colour; available buttons keep the colours already set.
        if (isUnlocked)
        {
            button.interactable = false;
            colorBlock.disabledColor = skillTreeManager.unlockedColor;
        } else if (!isUnlockable)
        {
            button.interactable = false;
            colorBlock.disabledColor = skillTreeManager.lockedColor;
        }
        else
        {
            button.interactable = true;
        }
        button.colors = colorBlock;
    }
}
