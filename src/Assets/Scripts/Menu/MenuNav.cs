using UnityEngine;

public class MenuNav : MonoBehaviour
{
    public GameObject player;

    // back to the menu's first page: the first child is shown, the other pages hidden
    public void switchBack()
    {
        // With no children this does nothing.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == 0);
        }
    }
}
