using System.Collections;
using UnityEngine;

// the tutorial's LevelInfo: plays each stage's text when the hero reaches it and allows the abilities one by one
public class TutorialManager : LevelInfo
{
    public static TutorialManager TutInstance { get { return Instance as TutorialManager; } }

    [SerializeField] Transform[] stages; // one place per TextRepository.TutorialText entry, in order
    [SerializeField] Transform staircase; // reached after the last stage: on to the next floor
    [SerializeField] float stageRadius = 1f;

    bool canDrag;
    bool canTeleport;
    bool canWeaponAbility;

    // LevelInfo's own Awake, Start and Update still run: the stages run in a coroutine
    void OnEnable()
    {
        StartCoroutine(runStages());
    }

    IEnumerator runStages()
    {
        yield return null;
        Transform hero = GameObject.Find("hero1").transform;
        TutorialAbilities abilities = hero.GetComponent<TutorialAbilities>();
        for (int i = 0; i < stages.Length; i++)
        {
            while (Vector2.Distance(hero.position, stages[i].position) > stageRadius)
            {
                yield return null;
            }
            TextManager.Instance.setSentences(TextRepository.TutorialText[i]);
            TextManager.Instance.startText();
            if (i == 5) // the crates
            {
                canDrag = true;
                abilities.allowDragging();
            }
            else if (i == 10) // the wall
            {
                canTeleport = true;
                abilities.allowTeleporting();
            }
            else if (i == 11)
            {
                canWeaponAbility = true;
                abilities.allowWeaponAbility();
            }
            else if (i == 15) // the dead end
            {
                abilities.allowRecalling();
            }
        }
        while (Vector2.Distance(hero.position, staircase.position) > stageRadius)
        {
            yield return null;
        }
        nextFloor();
    }

    public bool canPlayerDrag()
    {
        return canDrag;
    }

    public bool canPlayerTeleport()
    {
        return canTeleport;
    }

    public bool canPlayerWeaponAbility()
    {
        return canWeaponAbility;
    }
}
