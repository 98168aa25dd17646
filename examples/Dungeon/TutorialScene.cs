// The scene "Level Tutorial": the common objects with the tutorial's hero and TutorialManager, the places of its stages along a line
// (one per TextRepository.TutorialText entry, then the staircase) and a floor under them for the hero to walk and blink on.
using UnityEngine;
using UnityEngine.Tilemaps;

public static class TutorialScene
{
    public const float StageSpacing = 4;

    public static void build()
    {
        Scenes.common(true);
        TutorialManager tutorial = GameObject.Find("LevelInfo").GetComponent<TutorialManager>();
        // the tutorial's LevelInfo stays on as the run's LevelInfo on the floors after it
        tutorial.enemyPrefabs = Combat.enemyPrefabs();
        tutorial.barrelPrefabs = Combat.barrelPrefabs();
        tutorial.lightBarrelPrefabs = Combat.lightBarrelPrefabs();

        int count = TextRepository.TutorialText.Length;
        Transform[] stages = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            stages[i] = Scenes.make("Stage " + i).transform;
            stages[i].position = new Vector3(i * StageSpacing, 0, 0);
        }
        Transform staircase = Scenes.make("Staircase").transform;
        staircase.position = new Vector3(count * StageSpacing, 0, 0);
        Host.Set(tutorial, "stages", stages);
        Host.Set(tutorial, "staircase", staircase);
        Host.Set(tutorial, "stageRadius", 1f);

        // one tilemap of floor tiles covering the stages and the staircase
        GameObject grid = Scenes.make("Grid");
        grid.AddComponent<Grid>();
        Tilemap floor = Scenes.make("Floor", grid.transform).AddComponent<Tilemap>();
        for (int x = -3; x <= count * StageSpacing + 3; x++)
            for (int y = -3; y <= 2; y++)
                floor.SetTile(new Vector3Int(x, y, 0), tutorial.floorTile);
    }
}
