/*
 * Checks combat on a generated floor: the hero's shooting and reloading, bullet hits, crits,
 * piercing and dodging, barrels, enemy behaviour, room battles, alarm waves, blinking and
 * pathfinding. Each test builds a floor with Play.floor and places enemies or objects at cell
 * centres (x.5) beside the hero. Play lines and Play.until move the game forward between
 * assertions. The helpers read the private health and state fields by name, unlock skills straight
 * into PlayerStats, and take bullets from BulletPool. Enemies are often held still with immobilize
 * and a large drag, so that hits and blasts land where the test expects them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// prefabs[0] is used as the plain trooper throughout.
    /// </summary>
    static GameObject[] prefabs => LevelInfo.Instance.getEnemyPrefabs();
    /// <summary>
    /// the field is looked up by name when the test runs, so renaming Enemy's health or state
    /// breaks these helpers only then, not when compiling.
    /// </summary>
    static int health(Component enemy) => Play.field<int>(enemy, "health");
    static string state(Component enemy) => Play.field<string>(enemy, "state");
    static bool unlocked(SkillTree.Skill skill) { PlayerStats.Instance.unlockedSkills.Add(skill); return true; }

    // a player bullet flying right from x, or an enemy bullet flying left
    static Bomb fire(string pool, Vector2 from, float dir = -90) =>
        BulletPool.Instance.spawnFromPool(pool, from, 10, Quaternion.Euler(0, 0, dir)).GetComponent<Bomb>();

    [Fact]
    public void theHeroShootsOneShotAClickAndReloads()
    {
        Play.floor();
        Play.line("Mouse0 @3,0");
        // one click uses one round of the 12 and puts one projectile in the scene.
        Assert.Equal("11/..", Play.text("Ammo"));
        Assert.Single(GameObject.FindGameObjectsWithTag("Projectile"));
        Play.line("Mouse0 x20");
        // the count still reads 11 after this line, so this click fires no second shot.
        Assert.Equal("11/..", Play.text("Ammo"));
        Play.line("x1");
        Play.line("R");
        Assert.NotNull(GameObject.Find("Reload Bar"));
        // 49 steps after R the count is unchanged, and two steps later it is full and the bar is
        // gone; the reload finishes in that window.
        Play.line("x49");
        Assert.Equal("11/..", Play.text("Ammo"));
        Play.line("x2");
        Assert.Equal("12/..", Play.text("Ammo"));
        Assert.Null(GameObject.Find("Reload Bar"));
        for (int i = 0; i < 12; i++) { Play.line("Mouse0"); Play.line("x13"); }
        // twelve clicks 13 steps apart empty the magazine, and the reload bar appears without
        // pressing R.
        Assert.NotNull(GameObject.Find("Reload Bar"));
        Play.line("x50");
        Assert.Equal("12/..", Play.text("Ammo"));

        // an automatic weapon fires while held and stops when let go, let go while paused too
        Play.hero.GetComponent<Shooting>().swapWeapon(Scenes.weapon<Weapon>("rifle", "AUTO", 30, 2, 8, Art.Effect("Rifle Blaster Effect")).gameObject);
        Play.line("Mouse0 x10");
        // the rifle's full count is 30, so any other reading shows that holding Mouse0 fired.
        Assert.NotEqual("30/..", Play.text("Ammo"));
        // the button is held while P pauses and then unpauses; after that the count must stay
        // still for 30 steps, so firing does not carry on once released.
        Play.line("Mouse0 P");
        Play.line("x1");
        Play.line("P");
        string ammo = Play.text("Ammo");
        Play.line("x30");
        Assert.Equal(ammo, Play.text("Ammo"));
    }

    [Fact]
    public void bulletsHurtCritPierceStopAtWallsBreakCratesAndCanBeDodged()
    {
        Play.floor();
        Enemy trooper = Play.place<Enemy>(prefabs[0], new Vector2(3.5f, 0.5f));
        Play.line("x1");
        trooper.immobilize(100);
        // immobilize and the large drag keep the trooper from being pushed out of the bullet's
        // line.
        trooper.GetComponent<Rigidbody2D>().drag = 1000;
        Bomb bullet = fire("PlayerBullet", new Vector2(1.5f, 0.5f));
        Play.line("x20");
        Assert.Equal(4, health(trooper));
        // a pooled bullet is deactivated on hitting, not destroyed.
        Assert.False(bullet.gameObject.activeSelf);

        bullet = fire("PlayerBullet", new Vector2(1.5f, 0.5f));
        bullet.isCritical = true;
        Play.line("x20");
        // a critical hit takes 2, from 4 to 2, and shows the crit text.
        Assert.Equal(2, health(trooper));
        Assert.NotNull(GameObject.Find("Crit Text(Clone)"));

        // piercing: on through the trooper, once, and stopped by the wall
        unlocked(SkillTree.Skill.PiercingShots);
        // the trooper is put back on the line, since earlier hits may have moved it.
        trooper.transform.position = new Vector2(3.5f, 0.5f);
        bullet = fire("PlayerBullet", new Vector2(1.5f, 0.5f));
        Play.line("x12");
        Assert.Equal(1, health(trooper));
        // after 12 steps the piercing bullet has hit once (2 to 1) and is still active beyond the
        // trooper.
        Assert.True(bullet.gameObject.activeSelf);
        Play.line("x20");
        Assert.Equal(1, health(trooper));
        // 20 steps more: no second hit on the trooper, and the bullet is deactivated by the wall.
        Assert.False(bullet.gameObject.activeSelf);

        // the first bullet of a full magazine kills with OneShot
        unlocked(SkillTree.Skill.OneShot);
        // no shot has come from the hero's magazine yet, so this click is the first of a full one.
        Play.line("Mouse0 @3.5,0.5");
        Assert.Contains(GameObject.FindGameObjectsWithTag("Projectile"), b => b.GetComponent<Bomb>().isCritical);

        Object crate = Play.place<Object>(LevelInfo.Instance.barrelPrefabs[0], new Vector2(-2.5f, 0.5f));
        fire("PlayerBullet", new Vector2(-0.5f, 0.5f), 90);
        Play.line("x20");
        // the bullet flies left from -0.5 into the crate at -2.5 and leaves it at 2 health.
        Assert.Equal(2, Play.field<int>(crate, "health"));

        // an enemy bullet hurts the hero unless dodged
        PlayerStats.Instance.speedBoost();
        fire("EnemyBullet", new Vector2(2f, 0.5f), 90);
        Play.line("x10");
        // the speed boost makes this hit a dodge: health stays at 5 and the dodge text shows.
        Assert.Equal(5, LevelInfo.Instance.getPlayerHealth());
        Assert.NotNull(GameObject.Find("Dodge Text(Clone)"));
        Play.line("x60");
        fire("EnemyBullet", new Vector2(2f, 0.5f), 90);
        Play.line("x10");
        // 60 steps later the same shot lands, and health drops from 5 to 4.
        Assert.Equal(4, LevelInfo.Instance.getPlayerHealth());
    }

    [Fact]
    public void roomsHoldExplosiveAndLightBarrelsAndAShotExplosiveBarrelHurtsWhatIsBesideIt()
    {
        Play.floor(2);
        RoomManager first = Play.enterFirstRoom();
        Object[] objects = first.GetComponentsInChildren<Object>();
        Assert.Contains(objects, o => o.name.StartsWith("ExplBarrel"));
        // the Light2D search includes inactive children, so a light barrel counts even while its
        // light is off.
        Assert.Contains(objects, o => o.GetComponentInChildren<UnityEngine.Experimental.Rendering.Universal.Light2D>(true) != null);

        // in the starting room: a hurt trooper beside one barrel dies of its blast, the hero beside another is hit
        GameObject explBarrel = first.GetComponentInChildren<BattleGround>().explBarrelPrefab;
        Play.hero.GetComponent<PlayerController>().changePos(new Vector2(0.5f, 0.5f));
        Enemy trooper = Play.place<Enemy>(prefabs[0], new Vector2(3.5f, 1.5f));
        Play.line("x1");
        trooper.immobilize(100);
        // the trooper is hurt by 2 first, so one blast is enough to kill it.
        trooper.getHit(2, true);
        Play.place<Object>(explBarrel, new Vector2(3.5f, 0.5f));
        Play.place<Object>(explBarrel, new Vector2(1.5f, 0.5f));
        // the bullet flies left from 5.5 into the barrel at 3.5; the trooper above it dies (10
        // essence), and the hero, two cells from the other barrel, keeps 5 health.
        fire("PlayerBullet", new Vector2(5.5f, 0.5f), 90);
        Play.line("x20");
        Assert.Equal(10, PlayerStats.Instance.PlayerEssence);
        Assert.Equal(5, LevelInfo.Instance.getPlayerHealth());
        // fired down from 1.5,2.5 into the barrel beside the hero, whose blast takes him from 5 to
        // 4.
        fire("PlayerBullet", new Vector2(1.5f, 2.5f), 180);
        Play.line("x20");
        Assert.Equal(4, LevelInfo.Instance.getPlayerHealth());
    }

    [Fact]
    public void aRoomBattlePlacesEnemiesWithinItsDifficultyBudgetOnFloorAndClearingShowsATip()
    {
        Play.floor();
        // a non-zero HitsTaken lets the test show that clearing the room resets it.
        PlayerStats.Instance.HitsTaken = 4;
        RoomManager room = Play.enterFirstRoom();
        Transform battleGround = room.transform.Find("BattleGround");
        Vector3 size = battleGround.localScale;
        // for a BattleGround scaled 20 by 20 with a spawn factor of 1: ((20+20)/40)² × 1 × 100 =
        // 100 difficulty points at most.
        float budget = Mathf.Pow((size.x + size.y) / 40, 2) * LevelInfo.Instance.getEnemySpawnFactor() * 100;
        Enemy[] enemies = room.GetComponentsInChildren<Enemy>();
        Assert.NotEmpty(enemies);
        Assert.InRange(enemies.Sum(e => e.Difficulty), 0, budget);
        Tilemap map = room.GetComponent<Tilemap>();
        foreach (Component placed in enemies.Cast<Component>().Concat(room.GetComponentsInChildren<Object>()))
            Assert.StartsWith("floor", map.GetTile<Tile>(map.WorldToCell(placed.transform.position)).name);

        foreach (Enemy enemy in enemies) enemy.getHit(99, true);
        Play.until(() => room.getState() == "IDLE");
        // once the battle is over the tip text shows the teleport tip and HitsTaken goes back to
        // 0.
        Assert.Equal(TextRepository.TeleportTip, Play.text("Tip Text"));
        Assert.Equal(0, PlayerStats.Instance.HitsTaken);
    }

    [Fact]
    public void aTrooperDiesGivingEssenceAndForceAndLeavesItsRoom()
    {
        Play.floor();
        // using force first lowers the force bar, so the gain from the kill can be seen.
        LevelInfo.Instance.useForce(50);
        RoomManager room = Play.enterFirstRoom();
        unlocked(SkillTree.Skill.KillShield);
        // a shot far off uses one round, so the full magazine at 317 can only come from
        // KillRefresh.
        Play.line("Mouse0 @20,0.5");
        Assert.Equal("11/..", Play.text("Ammo"));
        Enemy[] enemies = room.GetComponentsInChildren<Enemy>();
        Enemy dead = enemies[0];
        dead.getHit(99, true);
        Assert.Equal("st_dying", dead.GetComponent<Animator>().state);
        Assert.All(dead.GetComponents<Collider2D>(), c => Assert.False(c.enabled));
        Assert.Equal(10, PlayerStats.Instance.PlayerEssence);
        // after useForce(50) and one kill the bar reads 110; KillShield makes the hero invincible.
        Assert.Equal(110, LevelInfo.Instance.getForceBar());
        Assert.True(LevelInfo.Instance.isInvinc);
        // KillRefresh: double essence, a full magazine and a dodging speed boost
        unlocked(SkillTree.Skill.KillRefresh);
        Enemy second = Play.place<Enemy>(prefabs[0], new Vector2(-3.5f, 0.5f));
        Play.line("x1");
        second.getHit(99, true);
        // with KillRefresh the second kill adds 20 where the first added 10: 10 + 20 = 30.
        Assert.Equal(30, PlayerStats.Instance.PlayerEssence);
        Assert.Equal("12/..", Play.text("Ammo"));
        Assert.Equal(1f, PlayerStats.Instance.DodgeChance);
        Play.line("x45");
        // the dying trooper is destroyed within 45 steps.
        Assert.True(dead == null);
        // the rest are killed so the room ends settled in IDLE.
        foreach (Enemy enemy in enemies.Skip(1)) enemy.getHit(99, true);
        Play.until(() => room.getState() == "IDLE");
    }

    [Fact]
    public void aTrooperNoticesTheHeroThenChasesAndShootsAndStaysStillWhileImmobilized()
    {
        Play.floor();
        Enemy trooper = Play.place<Enemy>(prefabs[0], new Vector2(3.5f, 0.5f));
        Play.line("x2");
        // two steps after placing, the trooper is already alert and has the alert effect as a
        // child.
        Assert.Equal("ALERT", state(trooper));
        Assert.NotNull(trooper.transform.Find("Alert Effect(Clone)"));
        Play.line("x50");
        Assert.Equal("CHASE", state(trooper));
        Play.until(() => GameObject.FindGameObjectsWithTag("EnemyProjectile").Length > 0, 100);
        Play.until(() => LevelInfo.Instance.getPlayerHealth() < 5, 200);

        // held: it only drifts to a stop
        trooper.immobilize(2);
        Play.line("x20");
        Vector3 still = trooper.transform.position;
        Play.line("x50");
        // 20 steps let it slow to a stop; over the next 50 it may move by at most 0.01.
        Assert.InRange((trooper.transform.position - still).magnitude, 0, 0.01f);

        // the baton swings at close range
        Enemy baton = Play.place<Enemy>(prefabs.First(p => p.GetComponent<BatonTrooper>() != null), new Vector2(1.5f, 0.5f));
        baton.gainAggro();
        // a baton trooper at two cells' distance gets to its baton swing, seen in its weapon's
        // animator.
        Play.until(() => baton.transform.Find("FireObject/Weapon").GetComponent<Animator>().state == "baton", 200);
    }

    [Fact]
    public void aDualieTrooperFightsInADungeonRoomAndDiesThere()
    {
        Play.floor();
        Enemy dualie = Play.place<Enemy>(prefabs.First(p => p.GetComponent<DualieTrooper>() != null), new Vector2(3.5f, 0.5f));
        Play.line("x1");
        // this prefab starts at 11 health; a 10 hit leaves 1 and plays the hurt animation, and the
        // final 1 kills it.
        Assert.Equal(11, health(dualie));
        dualie.gainAggro();
        Play.until(() => GameObject.FindGameObjectsWithTag("EnemyProjectile").Length > 0, 300);
        dualie.getHit(10, true);
        Assert.Equal("st_hurt", dualie.GetComponent<Animator>().state);
        Play.line("x30");
        dualie.getHit(1, true);
        Assert.Equal("st_dying", dualie.GetComponent<Animator>().state);
        // a dualie gives 20 essence, twice a trooper's 10.
        Assert.Equal(20, PlayerStats.Instance.PlayerEssence);
        Play.line("x45");
        Assert.True(dualie == null);
    }

    [Fact]
    public void aBattleStaysInItsRoomBehindTheDoorsOfEveryOpeningUntilCleared()
    {
        Play.floor();
        RoomManager room = Play.enterFirstRoom();
        Door[] doors = room.GetComponentsInChildren<Door>();
        // there are more doors than corridors from this room, and every door is closed while the
        // battle runs.
        Assert.True(doors.Length > room.GetComponentsInChildren<Corridor>().Length);
        Assert.All(doors, d => Assert.True(d.GetComponent<BoxCollider2D>().enabled));
        PlayerStats.Instance.GodEnabled = true;
        Play.line("I");

        // dualies dash about next to every door while the hero walks up and down: none gets out or into a wall
        Transform battleGround = room.transform.Find("BattleGround");
        foreach (Door door in doors)
        {
            Vector3 inward = (room.transform.position - door.transform.position).normalized;
            // each dualie is placed 2.5 units from its door toward the room's centre, and is
            // parented to BattleGround so the room's child searches find it.
            GameObject dualie = Object.Instantiate(prefabs.First(p => p.GetComponent<DualieTrooper>() != null), door.transform.position + inward * 2.5f, Quaternion.identity);
            dualie.transform.SetParent(battleGround);
            dualie.GetComponent<Enemy>().gainAggro();
        }
        // 15 lines of 50 steps, with the hero walking north and south in turn so the dualies keep
        // moving.
        for (int i = 0; i < 15; i++) Play.line(i % 2 == 0 ? "W x50" : "S x50");
        // the half-size of the Filter less a 0.6 margin: a 20 by 14 filter gives 9.4 by 6.4 around
        // the room's centre.
        Vector3 half = room.transform.Find("Filter").localScale / 2 - Vector3.one * 0.6f;
        Tilemap map = room.GetComponent<Tilemap>();
        foreach (Enemy enemy in room.GetComponentsInChildren<Enemy>())
        {
            Vector3 d = enemy.transform.position - room.transform.position;
            Assert.True(Mathf.Abs(d.x) < half.x && Mathf.Abs(d.y) < half.y, enemy.name + " left the room at " + enemy.transform.position);
            Assert.StartsWith("floor", map.GetTile<Tile>(map.WorldToCell(enemy.transform.position)).name);
        }

        foreach (Enemy enemy in room.GetComponentsInChildren<Enemy>()) enemy.getHit(99, true);
        Play.until(() => room.getState() == "IDLE");
        // once cleared, every door's collider is off again.
        Assert.All(doors, d => Assert.False(d.GetComponent<BoxCollider2D>().enabled));
    }

    [Fact]
    public void whileTheAlarmIsOnWavesOfEnemiesComeIntoTheRoom()
    {
        Play.floor();
        LightManager.LightInstance.activateAlarm();
        Play.line("x1");
        Assert.NotNull(GameObject.Find("Alarm Text"));
        // the alarm adds the alarm text and a light on the hero.
        Assert.NotNull(GameObject.Find("hero1/PlayerLight"));
        RoomManager room = Play.enterFirstRoom();
        PlayerStats.Instance.GodEnabled = true;
        Play.line("I");
        int before = room.GetComponentsInChildren<Enemy>().Length;
        Play.line("x1000");
        Enemy[] now = room.GetComponentsInChildren<Enemy>();
        // after 1000 steps the room holds more enemies than at entry, so a wave has come in.
        Assert.True(now.Length > before);
        Play.line("x60");
        // at least one enemy in the wave is chasing or in its default state.
        Assert.Contains(now, e => state(e) == "CHASE" || state(e) == "DEFAULT");
        LightManager.LightInstance.deactivateAlarm();
        Assert.Null(GameObject.Find("Alarm Text"));
    }

    [Fact]
    public void blinkingMakesTheRoomsEnemiesLoseTheHero()
    {
        Play.floor();
        RoomManager room = Play.enterFirstRoom();
        Enemy[] enemies = room.GetComponentsInChildren<Enemy>();
        foreach (Enemy enemy in enemies) enemy.gainAggro();
        // a blink to x 12 puts every enemy of the room back on patrol.
        Play.line("F @12,0.5");
        Assert.All(enemies, e => Assert.Equal("PATROL", state(e)));
    }

    [Fact]
    public void pathsGoAroundWallsAndThereIsNoneThroughAClosedOne()
    {
        Play.floor();
        Tilemap minimap = RoomTemplates.Instance.rooms[0].transform.Find("Minimap").GetComponent<Tilemap>();
        // clearing cells x = 0 from y -5 to 3 makes a wall, with only the cell at y 4 left open.
        for (int y = -5; y < 4; y++) minimap.SetTile(new Vector3Int(0, y, 0), null);
        Pathfinding.Instance.generateArray(minimap);
        // generateArray must be run again after the tiles change, or the old grid is searched.
        var path = Pathfinding.Instance.findVectorPath(new Vector2(-2.5f, -3.5f), new Vector2(2.5f, -3.5f));
        Assert.Equal(new Vector2(2.5f, -3.5f), path.Last());
        // the path must go through the open cell's centre (0.5, 4.5) and stay on tiles.
        Assert.Contains(path, p => p == new Vector2(0.5f, 4.5f));
        Assert.All(path, p => Assert.True(minimap.HasTile(minimap.WorldToCell(p))));
        minimap.SetTile(new Vector3Int(0, 4, 0), null);
        Pathfinding.Instance.generateArray(minimap);
        // with the last gap closed no path exists, and the result is empty rather than null.
        Assert.Empty(Pathfinding.Instance.findVectorPath(new Vector2(-2.5f, -3.5f), new Vector2(2.5f, -3.5f)));
    }
}
