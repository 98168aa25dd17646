using UnityEngine;

//The text of an effect (dodge, block, crit) over whom it happened to, until it is destroyed
public class DodgeText : MonoBehaviour
{
    private Transform target;
    private Vector3 offset = new Vector3(0, 0.8f, 0);

    public void setup(Transform target)
    {
        this.target = target;
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        //Stays where it is once the target is gone
        if (target != null) {
            transform.position = target.position + offset;
        }
    }
}
