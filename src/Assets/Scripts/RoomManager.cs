using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class RoomManager : MonoBehaviour
{
    private string state = "NEVER";
    private bool isEntry = false;

    private Activator activator;
    private BattleGround battleGround;
    private Door[] doors;
    private GameObject player;

    private List<Vector2> exits = new List<Vector2>();
    private bool goingNext = false;

    private void Awake()
    {
        activator = transform.Find("Filter").GetComponent<Activator>();
        battleGround = transform.Find("BattleGround").GetComponent<BattleGround>();
        doors = GetComponentsInChildren<Door>();
    }

    // Start is called before the first frame update
    void Start()
    {
        player = GameObject.Find("hero1");

        //register the room and its corridors
        RoomTemplates.Instance.addRoom(gameObject);
        foreach (Transform child in transform)
        {
            if (child.tag == "Corridor")
            {
                RoomTemplates.Instance.addCorridor(child.gameObject);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        foreach (Vector2 exitPos in exits)
        {
            //If the player is on the exit
            if ((player.transform.position - (Vector3)exitPos + new Vector3(-.5f, -.5f, 0)).magnitude < 1f && !goingNext)
            {
                goingNext = true;
                LevelInfo.Instance.nextFloor();
            }
        }
    }

    //the starting room: lit and never fought in
    public void setEntry()
    {
        isEntry = true;
        state = "IDLE";
        activator.changeState(state);
    }

    public bool getIsEntry()
    {
        return isEntry;
    }

    public string getState()
    {
        return state;
    }

    public void changeState(string newState)
    {
        //only a calm room fades out when left: a room being fought in stays so until cleared
        if (newState == "INACTIVE" && state != "IDLE")
        {
            return;
        }
        state = newState;

        if (state == "ACTIVE")
        {
            Pathfinding.Instance.generateArray(transform.Find("Minimap").GetComponent<Tilemap>());
            GameObject.Find("hero1").GetComponent<PlayerController>().setIsFighting(true);
            LightManager.LightInstance.rollForAlarm();
        }
        else if (state == "IDLE")
        {
            GameObject.Find("hero1").GetComponent<PlayerController>().setIsFighting(false);
        }

        activator.changeState(state);
        battleGround.changeState(state);
        foreach (Door door in doors)
        {
            door.changeState(state);
        }
    }

    public void spawnExit()
    {
        exits.Add(battleGround.spawnExit(LevelInfo.Instance.getExitTile(), LevelInfo.Instance.getExitMinimapTile()));
    }
}
