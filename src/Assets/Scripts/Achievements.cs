/*
 * Declares an achievements menu that adds nothing to MenuNav.
 */
using UnityEngine;

public class Achievements : MenuNav
{

}
