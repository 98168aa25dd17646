using UnityEngine;

// the tutorial's hero: moves like any hero, its abilities are TutorialAbilities
public class TutorialController : PlayerController
{
}
